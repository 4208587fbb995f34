using System;
using System.Text.RegularExpressions;
using GARRETRA.Shared;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// An OLAP cube defined in the metadata repository over a data set of a library, named "server:LIBRARY.MEMBER":
	/// the data set's character columns are the cube's dimensions, its numeric columns the measures.
	/// </summary>
	public class OlapCube : MetadataObject
	{
		private static readonly Regex s_DataSet = new Regex(@"^\s*(.+):(\w+)\.(\w+)\s*$");
		private readonly string m_DataSet;

		internal OlapCube(string name, OMFolder folder, string dataSet)
			: base(name, folder, OMFolder.CubeType)
		{
			m_DataSet = dataSet;
		}

		/// <summary>The data set the cube is built on.</summary>
		/// <exception cref="SDSException">The definition names no data set.</exception>
		public DNADecoder DataSet
		{
			get
			{
				Match m = s_DataSet.Match(m_DataSet);
				if (!m.Success)
				{
					throw new SDSException(eErrorCodes.SDSPathDoesNotExist, string.Format("The cube {0} names no data set as server:LIBRARY.MEMBER.", Name));
				}
				DNADecoder data = new DNADecoder(DNADecoder.eTypes.GARRETRA_DA_SASDAT, m.Groups[3].Value, 1);
				data.SetProperty(DNADecoder.eProperties.server, m.Groups[1].Value);
				data.SetProperty(DNADecoder.eProperties.library, m.Groups[2].Value);
				return data;
			}
		}
	}
}
