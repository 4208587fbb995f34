using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// A note the user writes in a process flow.
	/// </summary>
	public class Note : TextElement
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Note()
		{
		}

		/// <summary>Creates a note next to the target element, in the container with the given ID.</summary>
		public Note(Element target, string label, string container) : base(label, container)
		{
			if (target != null && !(target is ContainerElement) && !(target is ProjectCollection))
			{
				ParentID = target.ID;
			}
		}

		/// <summary>Note.</summary>
		public override ElementType Type => ElementType.Note;

		/// <summary>The note image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.GARRETRA_16X16_NOTE;

		/// <summary>txt.</summary>
		public override string DefaultExtension => "txt";

		/// <summary>A note can be opened in a word processor.</summary>
		public override bool CanSendToWord => true;
	}
}
