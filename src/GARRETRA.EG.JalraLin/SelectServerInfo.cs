using GARRETRA.EG.ProjectElements;
using GARRETRA.EG.SDS.Model;

namespace GARRETRA.EG.JalraLin
{
	/// <summary>
	/// Tag of an item of a "Select server" menu: the element to run and the server the item offers.
	/// </summary>
	public class SelectServerInfo
	{
		/// <summary>Pairs an element with a server.</summary>
		public SelectServerInfo(SubmitableElement submitableElement, Server server)
		{
			SubmitableElement = submitableElement;
			Server = server;
		}

		/// <summary>The element whose server the item sets.</summary>
		public SubmitableElement SubmitableElement { get; private set; }

		/// <summary>The server the item offers.</summary>
		public Server Server { get; private set; }
	}
}
