using GARRETRA.SharedImages;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// The code a task submits, shown as its own item (e.g. the generated code of an analysis task).
	/// </summary>
	public class Code : TextElement
	{
		/// <summary>Creates the element (used when reading a project file).</summary>
		protected Code()
		{
		}

		/// <summary>Creates the code item of a task.</summary>
		public Code(SubmitableElement task) : base("Code", task.Container)
		{
			ParentID = task.ID;
		}

		/// <summary>Code.</summary>
		public override ElementType Type => ElementType.Code;

		/// <summary>The code image.</summary>
		protected override Images.IMAGEID IconID => Images.IMAGEID.CODE;

		/// <summary>The task the code belongs to.</summary>
		public SubmitableElement Parent => GetParent() as SubmitableElement;

		/// <summary>The task's current code (the kept text when the task is gone).</summary>
		public override string Text
		{
			get
			{
				SubmitableElement task = Parent;
				return task != null ? task.SubmitString : base.Text;
			}
			set { base.Text = value; }
		}

		/// <summary>garretra (program files).</summary>
		public override string DefaultExtension => CodeTask.ProgramExtension;
	}
}
