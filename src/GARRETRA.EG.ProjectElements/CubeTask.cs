using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements.Forms;
using GARRETRA.Shared;
using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>A slice of a cube: the output table holds the cells an MDX query selects from the cube on its OLAP server.</summary>
	public class CubeTask : GeneratedCodeTask
	{
		private string m_Mdx = string.Empty;

		/// <summary>Creates the task (used when reading a project file).</summary>
		protected CubeTask()
		{
		}

		/// <summary>Creates a slice of <paramref name="cube"/> (all its measures) in the given container.</summary>
		public CubeTask(Cube cube, string container, ProjectCollection project)
			: base(project == null ? "Slice" : project.GetUniqueName("Slice of " + cube.Label), container)
		{
			AddInputData(cube);
			m_Mdx = string.Format("SELECT [Measures].MEMBERS ON COLUMNS FROM [{0}]", cube.Decoder.Name);
		}

		/// <summary>A cube slice.</summary>
		public override ElementType Type
		{
			get { return ElementType.CUBETASK; }
		}

		/// <summary>The cube image.</summary>
		protected override Images.IMAGEID IconID
		{
			get { return Images.IMAGEID.OLAP_CUBE; }
		}

		/// <summary>The cube the slice is taken from; null when it is gone.</summary>
		public Cube Cube
		{
			get { return InputData.Count > 0 ? InputData[0] as Cube : null; }
		}

		/// <summary>The MDX query selecting the slice.</summary>
		public string Mdx
		{
			get { return m_Mdx; }
			set { m_Mdx = value ?? string.Empty; }
		}

		/// <summary>An SQL query passing the MDX to the cube's OLAP server.</summary>
		protected override string BuildCode()
		{
			Cube cube = Cube;
			string host = cube == null ? string.Empty : cube.Decoder.GetProperty(DNADecoder.eProperties.HOST);
			StringBuilder sql = new StringBuilder("PROC SQL;").AppendLine();
			sql.AppendFormat("\tCONNECT TO OLAP (HOST=\"{0}\");", host).AppendLine();
			sql.AppendFormat("\tCREATE TABLE {0} AS SELECT * FROM CONNECTION TO OLAP ({1});", OutputTable, m_Mdx).AppendLine();
			return sql.AppendLine("\tDISCONNECT FROM OLAP;").AppendLine("QUIT;").ToString();
		}

		/// <summary>The MDX query.</summary>
		internal override Func<string> AddSettings(TaskDialog dialog)
		{
			TextBox mdx = DialogLayout.AddRow(dialog.Grid, "&MDX query:", new TextBox { Multiline = true, Text = m_Mdx }, true);
			return delegate
			{
				if (mdx.Text.Trim().Length == 0)
				{
					return "Enter the MDX query of the slice.";
				}
				m_Mdx = mdx.Text.Trim();
				return null;
			};
		}

		/// <summary>Writes the MDX query.</summary>
		protected internal override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);
			writer.WriteElementString("Mdx", m_Mdx);
		}

		/// <summary>Reads what WriteXml wrote.</summary>
		protected internal override void ReadXml(XmlNode node)
		{
			base.ReadXml(node);
			m_Mdx = ReadChildText(node, "Mdx", string.Empty);
		}
	}
}
