using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using GARRETRA.EG.ProjectElements;
using GARRETRA.Shared;
using GARRETRA.SharedUI.GraphicObjects;

namespace GARRETRA.EG.Controls
{
	/// <summary>
	/// The drawing of the active process flow: one box per element, an arrow from each element to
	/// what comes out of it (its results and the elements it is linked into). Selects, moves, opens,
	/// renames and deletes elements, and passes every other request to its host as a ProcessFlowEvent.
	/// </summary>
	public class ProcessFlowCanvas : GraphicView
	{
		/// <summary>
		/// All layout values are unzoomed units. Columns 170 apart leave 50 between boxes for
		/// arrows, and rows 76 apart leave 32.
		/// </summary>
		internal const int BoxWidth = 120;
		internal const int BoxHeight = 44;
		internal const int ColumnStep = 170;
		internal const int RowStep = 76;
		internal const int BoxMargin = 24;
		private const string LayoutTag = "ProcessFlowLayout";

		private ProjectCollection m_Project;
		private ContainerElement m_Flow;
		private Element m_Active;
		private readonly List<Element> m_Selected = new List<Element>();
		/// <summary>
		/// The unzoomed top-left corner of each placed box, keyed by element ID.
		/// </summary>
		private readonly Dictionary<string, Point> m_Positions = new Dictionary<string, Point>();
		private Point m_DragFrom;
		private bool m_Dragging;
		private TextBox m_RenameBox;
		private float m_PaintedZoom = 1f;

		/// <summary>
		/// Creates an empty drawing.
		/// </summary>
		public ProcessFlowCanvas()
		{
			// Double buffering with all painting in WM_PAINT avoids flicker. Selectable lets the
			// control take focus for keys.
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
				| ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.ResizeRedraw, true);
			this.BackColor = SystemColors.Window;
			// Required for the drag and drop overrides to be called.
			this.AllowDrop = true;
			this.TabStop = true;
		}

		#region Events

		/// <summary>
		/// A request to the host (open, add, properties, selection changed, ...).
		/// </summary>
		public event EventHandler<ProcessFlowEventArgs> ProcessFlowEvent;

		/// <summary>
		/// Asks the host to run the listed elements, in order.
		/// </summary>
		public event EventHandler<ProcessListEventArgs> RunProcessFlowEvent;

		/// <summary>
		/// Asks the host to make a stored process of the listed elements.
		/// </summary>
		public event EventHandler<ProcessListEventArgs> CreateStoredProcessEvent;

		/// <summary>
		/// Asks the host whether the user may use a task.
		/// </summary>
		public event TaskAuthorizationEventHandler IsTaskAuthorized;

		#endregion

		#region State

		/// <summary>
		/// The project shown; setting it drops the layout and selection of the previous one.
		/// </summary>
		internal ProjectCollection Project
		{
			get { return this.m_Project; }
			set
			{
				// The rename box belongs to an element of the old project, so its text is dropped.
				this.EndRename(false);
				if (this.m_Project != null)
				{
					// Unsubscribes so the previous project no longer calls into this control.
					this.m_Project.ElementAdded -= this.OnProjectChanged;
					this.m_Project.ElementDeleted -= this.OnElementDeleted;
					this.m_Project.ElementRenamed -= this.OnProjectChanged;
					this.m_Project.UpdateElementView -= this.OnProjectChanged;
					this.m_Project.ProjectOpened -= this.OnProjectOpened;
					this.m_Project.ProjectBeingSaved -= this.OnProjectBeingSaved;
				}
				this.m_Project = value;
				// Positions are keyed by element ID and belong to one project only.
				this.m_Positions.Clear();
				this.m_Selected.Clear();
				this.m_Flow = null;
				this.m_Active = null;
				this.ActiveData = null;
				this.IsDirty = false;
				if (value != null)
				{
					value.ElementAdded += this.OnProjectChanged;
					value.ElementDeleted += this.OnElementDeleted;
					value.ElementRenamed += this.OnProjectChanged;
					value.UpdateElementView += this.OnProjectChanged;
					value.ProjectOpened += this.OnProjectOpened;
					value.ProjectBeingSaved += this.OnProjectBeingSaved;
					this.m_Flow = FirstFlow(value);
					// With no process flow, the project itself becomes the active element.
					this.m_Active = (Element)this.m_Flow ?? value;
				}
				this.UpdateExtent();
			}
		}

		/// <summary>
		/// The process flow shown; setting it clears the selection.
		/// </summary>
		internal ContainerElement Flow
		{
			get { return this.m_Flow; }
			set
			{
				if (this.m_Flow != value)
				{
					// Unlike a project change, a pending rename is kept when the flow changes.
					this.EndRename(true);
					this.m_Flow = value;
					this.m_Selected.Clear();
					this.UpdateExtent();
				}
			}
		}

		/// <summary>
		/// The element the user works on: a selected element, the flow, or the project.
		/// </summary>
		internal Element ActiveElement
		{
			get { return this.m_Active; }
			set
			{
				if (value == null || this.m_Project == null)
				{
					this.m_Selected.Clear();
					this.m_Active = this.m_Flow;
				}
				else if (value is ProjectCollection)
				{
					this.m_Selected.Clear();
					this.m_Active = value;
				}
				else if (value is ContainerElement)
				{
					this.Flow = (ContainerElement)value;
					this.m_Selected.Clear();
					this.m_Active = value;
				}
				else
				{
					ContainerElement flow = value.GetContainer();
					if (flow != null)
					{
						this.Flow = flow;
					}
					this.m_Selected.Clear();
					// Only an element of the shown flow is selected. When GetContainer gives null,
					// the shown flow stays and the element becomes active without being selected.
					if (value.Container == (this.m_Flow == null ? null : this.m_Flow.ID))
					{
						this.m_Selected.Add(value);
					}
					this.m_Active = value;
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// The data new tasks take as input; its label is shown in bold.
		/// </summary>
		internal ICanBeInputData ActiveData { get; set; }

		/// <summary>
		/// True when elements were moved since the project was opened or saved.
		/// </summary>
		internal bool IsDirty { get; private set; }

		/// <summary>
		/// The elements of the shown flow (links excluded).
		/// </summary>
		internal IList<Element> FlowElements
		{
			get
			{
				return this.m_Project == null || this.m_Flow == null
					? new List<Element>() : this.m_Project.GetAllElementsInContainer(this.m_Flow.ID);
			}
		}

		/// <summary>
		/// The selected elements.
		/// </summary>
		public IList<Element> GetSelectedElements()
		{
			// A copy, so callers cannot change the selection through it.
			return new List<Element>(this.m_Selected);
		}

		/// <summary>
		/// The runnable elements of the shown flow, in the order they run.
		/// </summary>
		public IList<ProcessObject> GetProcessList()
		{
			return this.m_Flow == null || this.m_Flow.Project == null ? new ProcessObject[0] : this.m_Flow.GetProcessList();
		}

		/// <summary>
		/// Adds an element to the selection or takes it out; a flow becomes the shown flow;
		/// (null, false) clears the selection.
		/// </summary>
		internal void SetState(Element element, bool selected)
		{
			if (element == null)
			{
				if (!selected)
				{
					this.m_Selected.Clear();
				}
			}
			else if (element is ContainerElement)
			{
				if (selected)
				{
					this.Flow = (ContainerElement)element;
					// Setting Flow already clears the selection.
					this.m_Active = element;
				}
			}
			else if (!selected)
			{
				this.m_Selected.Remove(element);
			}
			else if (this.m_Flow != null && element.Container == this.m_Flow.ID && !this.m_Selected.Contains(element))
			{
				this.m_Selected.Add(element);
				this.m_Active = element;
			}
			this.Invalidate();
		}

		/// <summary>
		/// Ends a rename in progress (keeping the new name) and a move in progress.
		/// </summary>
		internal void Flush()
		{
			this.EndRename(true);
			this.m_Dragging = false;
		}

		#endregion

		#region Running

		/// <summary>
		/// Asks the host to run the given elements, in the order of the flows; false when none can run.
		/// </summary>
		internal bool RequestRun(ICollection<Element> elements, IEnumerable<ProcessObject> order)
		{
			List<ProcessObject> list = new List<ProcessObject>();
			foreach (ProcessObject process in order)
			{
				Element element = process.Runnable as Element;
				// A null collection means every element. Elements that cannot run are skipped, and
				// the order of the list is kept.
				if (element != null && (elements == null || elements.Contains(element)) && process.Runnable.CanRun)
				{
					list.Add(process);
				}
			}
			if (list.Count == 0)
			{
				return false;
			}
			EventHandler<ProcessListEventArgs> handler = this.RunProcessFlowEvent;
			if (handler != null)
			{
				handler(this, new ProcessListEventArgs(list.ToArray()));
			}
			return true;
		}

		/// <summary>
		/// The element and every element downstream of it in its flow.
		/// </summary>
		internal ICollection<Element> GetBranch(Element start)
		{
			HashSet<Element> branch = new HashSet<Element>();
			Stack<Element> pending = new Stack<Element>();
			pending.Push(start);
			while (pending.Count > 0)
			{
				Element element = pending.Pop();
				// Add returns false for elements already taken, which ends cycles. Children in
				// other flows are not followed.
				if (branch.Add(element) && this.m_Project != null)
				{
					foreach (Element child in this.m_Project.GetChildren(element))
					{
						if (child.Container == start.Container)
						{
							pending.Push(child);
						}
					}
				}
			}
			return branch;
		}

		/// <summary>
		/// Asks the host to make a stored process of the selected elements, or of the whole flow when none is selected.
		/// </summary>
		public void CreateStoredProcessFromFlow()
		{
			List<ProcessObject> list = new List<ProcessObject>();
			foreach (ProcessObject process in this.GetProcessList())
			{
				// A runnable that is not an Element is never in the selection, so with a selection
				// it is left out.
				if (this.m_Selected.Count == 0 || this.m_Selected.Contains(process.Runnable as Element))
				{
					list.Add(process);
				}
			}
			EventHandler<ProcessListEventArgs> handler = this.CreateStoredProcessEvent;
			if (list.Count > 0 && handler != null)
			{
				handler(this, new ProcessListEventArgs(list.ToArray()));
			}
		}

		#endregion

		#region Layout

		private float ZoomScale
		{
			// Floored at 0.1 so HitTest, dragging and sizing never divide or scale by zero.
			get { return Math.Max(0.1f, (float)this.Zoom); }
		}

		/// <summary>
		/// Where the element's box is (unzoomed); an element placed for the first time goes one column
		/// right of the elements it comes from, in the first free row.
		/// </summary>
		internal Rectangle GetBounds(Element element)
		{
			Point position;
			if (!this.m_Positions.TryGetValue(element.ID, out position))
			{
				// The column is the longest chain of parents inside the same flow. An element with
				// a parent that itself has a parent gets column 2, so x = 24 + 2 * 170 = 364.
				int column = this.Level(element, new HashSet<Element>());
				position = new Point(BoxMargin + column * ColumnStep, BoxMargin);
				while (this.IsTaken(position))
				{
					position.Y += RowStep;
				}
				this.m_Positions[element.ID] = position;
			}
			return new Rectangle(position, new Size(BoxWidth, BoxHeight));
		}

		private int Level(Element element, HashSet<Element> seen)
		{
			int level = 0;
			// The shared set stops the recursion on cycles. A parent met again through another
			// path counts as level 0.
			if (seen.Add(element))
			{
				foreach (Element parent in element.GetParents())
				{
					if (parent.Container == element.Container)
					{
						level = Math.Max(level, this.Level(parent, seen) + 1);
					}
				}
			}
			return level;
		}

		private bool IsTaken(Point position)
		{
			// The test area runs the full row height, centred on the box: from 16 above its top to
			// 16 below its bottom (76 - 44 = 32, split in half). A box at Y 24 tests Y 8 to 84, so
			// the next free row starts at 100. The element being placed has no position yet, so it
			// never blocks itself.
			Rectangle wanted = new Rectangle(position.X, position.Y - (RowStep - BoxHeight) / 2, BoxWidth, RowStep);
			foreach (Element element in this.FlowElements)
			{
				Point other;
				if (this.m_Positions.TryGetValue(element.ID, out other) && wanted.IntersectsWith(new Rectangle(other, new Size(BoxWidth, BoxHeight))))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The element whose box holds the (control) point, or null.
		/// </summary>
		internal Element HitTest(Point point)
		{
			// Converts control coordinates to unzoomed ones. The scan runs last to first, so the
			// box painted last (on top) wins.
			PointF p = new PointF(point.X / this.ZoomScale, point.Y / this.ZoomScale);
			IList<Element> elements = this.FlowElements;
			for (int i = elements.Count - 1; i >= 0; i--)
			{
				// GetBounds places an element on first use, so a hit test can assign positions.
				if (this.GetBounds(elements[i]).Contains(Point.Round(p)))
				{
					return elements[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Sizes the control to the drawing (so that the host scrolls it) and redraws.
		/// </summary>
		internal void UpdateExtent()
		{
			int width = 0, height = 0;
			foreach (Element element in this.FlowElements)
			{
				Rectangle bounds = this.GetBounds(element);
				// A box at (364, 24) needs 508 by 92; at zoom 1.5 that becomes 762 by 138.
				width = Math.Max(width, bounds.Right + BoxMargin);
				height = Math.Max(height, bounds.Bottom + BoxMargin);
			}
			// Records the zoom this size was made for; OnPaint compares against it.
			this.m_PaintedZoom = this.ZoomScale;
			Size size = new Size((int)(width * this.m_PaintedZoom), (int)(height * this.m_PaintedZoom));
			if (this.Parent != null)
			{
				// Never smaller than the parent's client area.
				size = new Size(Math.Max(size.Width, this.Parent.ClientSize.Width), Math.Max(size.Height, this.Parent.ClientSize.Height));
			}
			this.Size = size;
			this.Invalidate();
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the arrows, then the boxes of the shown flow.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (this.ZoomScale != this.m_PaintedZoom)
			{
				// Zoom changed since the control was last sized. Resizing is deferred to after
				// this paint instead of being done inside it.
				this.BeginInvoke(new MethodInvoker(this.UpdateExtent));
			}
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.ScaleTransform(this.ZoomScale, this.ZoomScale);
			IList<Element> elements = this.FlowElements;
			if (elements.Count == 0)
			{
				string text = this.m_Flow == null ? "No process flow" : "This process flow is empty";
				g.DrawString(text, this.Font, SystemBrushes.GrayText, BoxMargin, BoxMargin);
				return;
			}
			using (Pen arrow = new Pen(SystemColors.ControlDarkDark, 1.5f))
			{
				arrow.CustomEndCap = new AdjustableArrowCap(4, 5);
				foreach (Element element in elements)
				{
					Rectangle from = this.GetBounds(element);
					// m_Project is not null here, because FlowElements is empty without a project
					// and the method returned above.
					foreach (Element child in this.m_Project.GetChildren(element))
					{
						// Only arrows within the shown flow, and none from an element to itself.
						if (child.Container == element.Container && !ReferenceEquals(child, element))
						{
							Rectangle to = this.GetBounds(child);
							// Runs from the middle of the source's right edge to the middle of the
							// target's left edge.
							g.DrawLine(arrow, from.Right, from.Top + BoxHeight / 2, to.Left, to.Top + BoxHeight / 2);
						}
					}
				}
			}
			using (Font bold = new Font(this.Font, FontStyle.Bold))
			using (StringFormat format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, LineAlignment = StringAlignment.Center })
			{
				foreach (Element element in elements)
				{
					// The box of the active input data gets the bold font, compared by reference.
					this.DrawBox(g, element, this.GetBounds(element), ReferenceEquals(element, this.ActiveData) ? bold : this.Font, format);
				}
			}
		}

		private void DrawBox(Graphics g, Element element, Rectangle box, Font font, StringFormat format)
		{
			bool selected = this.m_Selected.Contains(element);
			g.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Control, box);
			using (Pen border = new Pen(element.HasError ? Color.Firebrick : SystemColors.ControlDark, element.HasError ? 2f : 1f))
			{
				g.DrawRectangle(border, box);
			}
			g.DrawIcon(element.IconSmall, new Rectangle(box.Left + 4, box.Top + 4, 16, 16));
			Brush text = selected ? SystemBrushes.HighlightText : SystemBrushes.ControlText;
			g.DrawString(element.Label, font, text, new RectangleF(box.Left + 24, box.Top + 2, box.Width - 28, 20), format);
			g.DrawString(element.Type.ToString(), this.Font, selected ? text : SystemBrushes.GrayText,
				new RectangleF(box.Left + 4, box.Top + 22, box.Width - 8, 20), format);
			// The focus mark is shown only while the control has focus, which is why the focus
			// handlers redraw.
			if (ReferenceEquals(element, this.m_Active) && this.Focused)
			{
				ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(box, 3, 3));
			}
		}

		#endregion

		#region Mouse and keys

		/// <summary>
		/// Selects what is under the mouse (Ctrl adds or removes it) and begins a move.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Takes focus so later keys come here. Any open rename keeps its text.
			this.Focus();
			this.EndRename(true);
			Element hit = this.HitTest(e.Location);
			if (hit == null)
			{
				this.m_Selected.Clear();
				this.m_Active = this.m_Flow;
			}
			else if ((Control.ModifierKeys & Keys.Control) == Keys.Control && e.Button == MouseButtons.Left)
			{
				// Ctrl+click toggles the element. Remove returns false when it was not selected.
				if (!this.m_Selected.Remove(hit))
				{
					this.m_Selected.Add(hit);
				}
				this.m_Active = hit;
			}
			else
			{
				// Pressing on an element that is already selected keeps the whole selection, so a
				// group can be dragged together.
				if (!this.m_Selected.Contains(hit))
				{
					this.m_Selected.Clear();
					this.m_Selected.Add(hit);
				}
				this.m_Active = hit;
			}
			this.m_DragFrom = e.Location;
			// A move starts only with the left button on a box.
			this.m_Dragging = hit != null && e.Button == MouseButtons.Left;
			this.Invalidate();
			if (this.m_Active != null)
			{
				// m_Active can be null when there is no flow, and then nothing is raised.
				this.Fire(ProcessFlowEventType.SelectionChanged, this.m_Active, null);
			}
		}

		/// <summary>
		/// Moves the selected boxes with the mouse.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!this.m_Dragging || e.Button != MouseButtons.Left)
			{
				return;
			}
			// Converts the mouse offset to unzoomed units and truncates it. The drag origin moves
			// on only after a whole-unit move, so small mouse steps add up instead of being lost.
			// At zoom 2, a 1-pixel move gives 0 and waits for the next pixel.
			int dx = (int)((e.X - this.m_DragFrom.X) / this.ZoomScale);
			int dy = (int)((e.Y - this.m_DragFrom.Y) / this.ZoomScale);
			if (dx == 0 && dy == 0)
			{
				return;
			}
			this.MoveSelection(dx, dy);
			this.m_DragFrom = e.Location;
		}

		/// <summary>
		/// Moves the selected boxes (never left of or above the drawing's edge).
		/// </summary>
		internal void MoveSelection(int dx, int dy)
		{
			foreach (Element element in this.m_Selected)
			{
				Rectangle bounds = this.GetBounds(element);
				// Each box is clamped on its own. At the edge, a group can lose its shape.
				this.m_Positions[element.ID] = new Point(Math.Max(0, bounds.X + dx), Math.Max(0, bounds.Y + dy));
			}
			// Dirty only when something was selected; an earlier dirty state is kept.
			this.IsDirty = this.m_Selected.Count > 0 || this.IsDirty;
			this.UpdateExtent();
		}

		/// <summary>
		/// Ends a move; the right button opens the context menu.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Any released button ends a move.
			this.m_Dragging = false;
			if (e.Button == MouseButtons.Right && this.m_Project != null)
			{
				this.BuildContextMenu().Show(this, e.Location);
			}
		}

		/// <summary>
		/// Opens the element under the mouse.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			Element hit = this.HitTest(e.Location);
			if (hit != null && e.Button == MouseButtons.Left)
			{
				// Stops the move so the double click does not also drag the box.
				this.m_Dragging = false;
				this.Fire(ProcessFlowEventType.OpenElement, hit, null);
			}
		}

		/// <summary>
		/// Enter opens, Delete deletes, F2 renames, Ctrl+A selects all, the arrows move the selection.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Enter and F2 act only when the active element is also selected. Otherwise the active
			// element is the flow or the project.
			Element active = this.m_Selected.Contains(this.m_Active) ? this.m_Active : null;
			switch (e.KeyCode)
			{
				case Keys.Enter:
					if (active != null)
						this.Fire(ProcessFlowEventType.OpenElement, active, null);
					break;
				case Keys.Delete:
					this.DeleteSelection();
					break;
				case Keys.F2:
					if (active != null)
						this.BeginRename(active);
					break;
				case Keys.A:
					if (e.Control)
					{
						this.m_Selected.Clear();
						this.m_Selected.AddRange(this.FlowElements);
						this.Invalidate();
					}
					break;
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					// Shift moves 1 unzoomed unit; otherwise the step is 10.
					int step = e.Shift ? 1 : 10;
					this.MoveSelection(e.KeyCode == Keys.Left ? -step : e.KeyCode == Keys.Right ? step : 0,
						e.KeyCode == Keys.Up ? -step : e.KeyCode == Keys.Down ? step : 0);
					break;
				default:
					// Other keys leave e.Handled false.
					return;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Keeps the arrow keys for moving boxes.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			// Without this the arrow keys would move focus to another control and never reach
			// OnKeyDown.
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		/// <summary>
		/// Deletes the selected elements through the project (which asks the user first).
		/// </summary>
		internal void DeleteSelection()
		{
			// Works on a copy because each deletion raises ElementDeleted, and OnElementDeleted
			// then removes the element from m_Selected during the loop. A false from DeleteItem
			// stops deleting the rest.
			foreach (Element element in this.m_Selected.ToArray())
			{
				if (this.m_Project.ContainsElement(element) && !this.m_Project.DeleteItem(element))
				{
					break;
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// Redraws the focus mark.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		/// <summary>
		/// Redraws without the focus mark.
		/// </summary>
		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		#endregion

		#region Rename

		private void BeginRename(Element element)
		{
			this.EndRename(false);
			Rectangle box = this.GetBounds(element);
			this.m_RenameBox = new TextBox
			{
				Text = element.Label,
				Tag = element,
				Bounds = new Rectangle((int)(box.X * this.ZoomScale), (int)(box.Bottom * this.ZoomScale), (int)(box.Width * this.ZoomScale), 20)
			};
			this.m_RenameBox.KeyDown += (s, e) =>
			{
				if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
				{
					bool keep = e.KeyCode == Keys.Enter;
					e.Handled = e.SuppressKeyPress = true;
					// Deferred so the box is not removed and disposed inside its own KeyDown
					// handler.
					this.BeginInvoke(new MethodInvoker(() => this.EndRename(keep)));
				}
			};
			// Leaving the box keeps the typed name. A second queued call is harmless, because
			// EndRename returns when no box is open.
			this.m_RenameBox.LostFocus += (s, e) => this.BeginInvoke(new MethodInvoker(() => this.EndRename(true)));
			this.Controls.Add(this.m_RenameBox);
			this.m_RenameBox.SelectAll();
			this.m_RenameBox.Focus();
		}

		private void EndRename(bool keep)
		{
			TextBox box = this.m_RenameBox;
			if (box == null)
			{
				return;
			}
			// Cleared before the box is removed. Removing it can move focus and queue another
			// EndRename, which must then find no box and return.
			this.m_RenameBox = null;
			Element element = (Element)box.Tag;
			string label = box.Text.Trim();
			this.Controls.Remove(box);
			box.Dispose();
			// An empty, unchanged or orphaned name is dropped. So is the name of an element no
			// longer in the project.
			if (keep && label.Length > 0 && label != element.Label && this.m_Project != null && this.m_Project.ContainsElement(element))
			{
				try
				{
					this.m_Project.RenameElement(element, label);
				}
				catch (ArgumentException ex)
				{
					MessageBox.Show(this, ex.Message, this.FindForm() == null ? string.Empty : this.FindForm().Text);
				}
			}
			this.Invalidate();
		}

		#endregion

		#region Context menu

		private ContextMenuStrip BuildContextMenu()
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			// Disposal is deferred so the menu is not disposed inside its own Closed event.
			menu.Closed += (s, e) => this.BeginInvoke(new MethodInvoker(menu.Dispose));
			Element element = this.m_Selected.Contains(this.m_Active) ? this.m_Active : null;
			if (element == null)
			{
				this.AddItem(menu, "New &Program", ProcessFlowEventType.AddNewCode, this.m_Flow);
				this.AddItem(menu, "New &Note", ProcessFlowEventType.AddNote, this.m_Flow);
				this.AddItem(menu, "New Process &Flow", ProcessFlowEventType.AddNewProcessFlow, null);
				this.AddItem(menu, "Open &Data...", ProcessFlowEventType.OpenData, null);
				this.AddItem(menu, "Open Pr&ogram...", ProcessFlowEventType.OpenCode, null);
				if (this.m_Flow != null)
				{
					menu.Items.Add(new ToolStripSeparator());
					// RequestRun with null runs every runnable element of the flow.
					menu.Items.Add("&Run Process Flow", null, (s, e) => this.RequestRun(null, this.GetProcessList())).Enabled = this.GetProcessList().Count > 0;
					this.AddItem(menu, "&Schedule Process Flow...", ProcessFlowEventType.ScheduleElement, this.m_Flow);
					menu.Items.Add("Create Stored Process from Flow...", null, (s, e) => this.CreateStoredProcessFromFlow()).Enabled = this.GetProcessList().Count > 0;
					this.AddItem(menu, "P&roperties", ProcessFlowEventType.Properties, this.m_Flow);
				}
				return menu;
			}
			IRunnable runnable = element as IRunnable;
			this.AddItem(menu, "&Open", ProcessFlowEventType.OpenElement, element);
			if (runnable != null)
			{
				this.AddItem(menu, "&Modify", ProcessFlowEventType.ModifyElement, element).Enabled = this.IsAuthorized(element);
				this.AddItem(menu, "&Run", ProcessFlowEventType.RunElement, element).Enabled = runnable.CanRun;
				menu.Items.Add("Run &Branch from Here", null, (s, e) => this.RequestRun(this.GetBranch(element), this.GetProcessList())).Enabled = runnable.CanRun;
				this.AddItem(menu, "Create S&tored Process...", ProcessFlowEventType.AddNewStoredProcess, element);
			}
			// Each name passed by AddElementActions must be a member name of ProcessFlowEventType,
			// or Enum.Parse throws.
			AddElementActions(element, (text, type) => this.AddItem(menu, text, (ProcessFlowEventType)Enum.Parse(typeof(ProcessFlowEventType), type), element));
			menu.Items.Add(new ToolStripSeparator());
			this.AddItem(menu, "&Export...", ProcessFlowEventType.ExportAs, element).Enabled = element is IExportable;
			ToolStripMenuItem sendTo = new ToolStripMenuItem("Sen&d To");
			this.AddItem(sendTo.DropDownItems, "Microsoft &Excel", ProcessFlowEventType.SendToExcel, element).Enabled = element.CanSendToExcel;
			this.AddItem(sendTo.DropDownItems, "Microsoft &Word", ProcessFlowEventType.SendToWord, element).Enabled = element.CanSendToWord;
			this.AddItem(sendTo.DropDownItems, "Microsoft &PowerPoint", ProcessFlowEventType.SendToPowerPoint, element).Enabled = element.CanSendToPowerPoint;
			this.AddItem(sendTo.DropDownItems, "E-&mail Recipient", ProcessFlowEventType.SendToMail, element).Enabled = element.CanSendToMailRecipient;
			this.AddItem(sendTo.DropDownItems, "&Default Viewer", ProcessFlowEventType.SendToSystemViewer, element).Enabled = element.CanSendToSystemViewer;
			menu.Items.Add(sendTo);
			menu.Items.Add(new ToolStripSeparator());
			menu.Items.Add("Rena&me", null, (s, e) => this.BeginRename(element));
			menu.Items.Add("De&lete", null, (s, e) => this.DeleteSelection());
			this.AddItem(menu, "P&roperties", ProcessFlowEventType.Properties, element);
			return menu;
		}

		private ToolStripItem AddItem(ContextMenuStrip menu, string text, ProcessFlowEventType type, Element element)
		{
			return this.AddItem(menu.Items, text, type, element);
		}

		private ToolStripItem AddItem(ToolStripItemCollection items, string text, ProcessFlowEventType type, Element element)
		{
			return items.Add(text, null, (s, e) => this.Fire(type, element, null));
		}

		/// <summary>
		/// The text of a menu item, from MenuStrings.resx.
		/// </summary>
		internal static string MenuText(string key)
		{
			// A null Culture makes ResourceManager use the current UI culture. A missing key gives
			// null.
			return GARRETRA.EG.JalraLin.MenuStrings.ResourceManager.GetString(key, GARRETRA.EG.JalraLin.MenuStrings.Culture);
		}

		/// <summary>
		/// Adds the items of what the host does with this kind of element (a code template of a task, a task's
		/// natural-language view, publishing, a stored process's code written to or read from its server);
		/// <paramref name="add"/> makes an item from its text and the name of the event it raises.
		/// </summary>
		internal static void AddElementActions(Element element, Func<string, string, ToolStripItem> add)
		{
			if (element is SubmitableElement || element is Code)
				add(MenuText("Contextual.CreateCodeTemplate"), "CreateCodeTemplate");
			if (element is EGTask)
				add(MenuText("Contextual.NaturalLanguageView"), "LaunchPluginAsStep");
			if (element.CanPublish)
				add(MenuText("File.Publish"), "OpenInEditor");
			// The write and synchronize items appear only for a stored process whose parent is a
			// SubmitableElement, and they are enabled from that parent's flags.
			SubmitableElement source = element is StoredProcess ? element.GetParent() as SubmitableElement : null;
			if (source != null)
			{
				add(MenuText("Contextual.StoredProcess.WriteCode"), "WriteCodeToStoredProcessServer").Enabled = source.CanWriteCodeToStoredProcessServer;
				add(MenuText("Contextual.StoredProcess.Synchronize"), "SynchronizeWithStoredProcessServer").Enabled = source.CanSynchronizeCodeWithStoredProcessServer;
			}
		}

		/// <summary>
		/// Asks the host whether the user may use the task an element runs; elements that are not
		/// add-in tasks are always allowed.
		/// </summary>
		internal bool IsAuthorized(Element element)
		{
			string clsid = TaskClsid(element);
			TaskAuthorizationEventHandler handler = this.IsTaskAuthorized;
			// Without a handler, every task is allowed.
			if (clsid == null || handler == null)
			{
				return true;
			}
			TaskAuthorizationEventArgs args = new TaskAuthorizationEventArgs(clsid);
			handler(args);
			return args.Authorized;
		}

		/// <summary>
		/// The CLSID of the add-in task an element runs, or null.
		/// </summary>
		internal static string TaskClsid(Element element)
		{
			EGTask task = element as EGTask;
			// Format "B" gives braces around the hyphenated hex digits, upper-cased here.
			return task == null ? null : task.TaskGuid.ToString("B").ToUpperInvariant();
		}

		#endregion

		#region Drag and drop

		/// <summary>
		/// Accepts files dropped from the desktop, server objects from the server list and tasks from the task list.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			base.OnDragEnter(e);
			// Drops are refused while no project is shown.
			e.Effect = CanDrop(e.Data) && this.m_Project != null ? DragDropEffects.Copy : DragDropEffects.None;
		}

		/// <summary>
		/// True for what the flow and the project tree take: files, server objects (a DNADecoder) and tasks.
		/// </summary>
		internal static bool CanDrop(IDataObject data)
		{
			return data.GetDataPresent(DataFormats.FileDrop) || data.GetDataPresent(typeof(DNADecoder)) || data.GetDataPresent(TaskListView.DragFormat);
		}

		/// <summary>
		/// Passes a dropped server object to the project, asks the host to launch a dropped task on the element under
		/// it, to open a dropped project file or to add the other dropped files.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs e)
		{
			base.OnDragDrop(e);
			// Drop coordinates are screen coordinates. Without a box under the point, the target
			// is the shown flow, which may be null.
			Element target = this.HitTest(this.PointToClient(new Point(e.X, e.Y))) ?? this.m_Flow;
			DNADecoder decoder = e.Data.GetData(typeof(DNADecoder)) as DNADecoder;
			string task = e.Data.GetData(TaskListView.DragFormat) as string;
			// A server object takes precedence over a task. Dropped files are handled in addition
			// to either.
			if (decoder != null && this.m_Project != null)
			{
				this.m_Project.DropObject(decoder, target);
			}
			else if (task != null)
			{
				this.Fire(ProcessFlowEventType.AddTask, target, task);
			}
			string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (files == null)
			{
				return;
			}
			foreach (string file in files)
			{
				// Only the .egp extension, in any case, counts as a project.
				bool isProject = string.Equals(Path.GetExtension(file), ".egp", StringComparison.OrdinalIgnoreCase);
				this.Fire(isProject ? ProcessFlowEventType.AddProjectFile : ProcessFlowEventType.AddExistingDataFile, target, file);
			}
		}

		#endregion

		#region Project events

		private void OnProjectChanged(object sender, ProjectCollectionEventArgs e)
		{
			// Project events may arrive on another thread. They are re-posted to the UI thread
			// before touching the control.
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(this.OnProjectChanged), sender, e);
				return;
			}
			// The first flow added becomes the shown flow when none is shown.
			if (this.m_Flow == null && e.element is ContainerElement)
			{
				this.m_Flow = (ContainerElement)e.element;
			}
			this.UpdateExtent();
		}

		private void OnElementDeleted(object sender, ProjectCollectionEventArgs e)
		{
			if (this.InvokeRequired)
			{
				this.BeginInvoke(new ProjectCollection.ProjectCollectionEventHandler(this.OnElementDeleted), sender, e);
				return;
			}
			Element element = e.element;
			this.m_Selected.Remove(element);
			this.m_Positions.Remove(element.ID);
			if (ReferenceEquals(element, this.m_Flow))
			{
				this.m_Flow = FirstFlow(this.m_Project);
			}
			// The active element falls back to the shown flow, which may be null.
			if (ReferenceEquals(element, this.m_Active) || this.m_Active == null)
			{
				this.m_Active = this.m_Flow;
			}
			this.UpdateExtent();
		}

		private void OnProjectOpened(object sender, ProjectCollectionEventArgs e)
		{
			XmlNode layout = e.xNode == null ? null : e.xNode[LayoutTag];
			if (layout != null)
			{
				// Every child of the layout node must be an element with ID, X and Y. A missing or
				// non-integer X or Y makes int.Parse throw. Read positions are added to any
				// already held.
				foreach (XmlElement node in layout.ChildNodes)
				{
					this.m_Positions[node.GetAttribute("ID")] = new Point(
						int.Parse(node.GetAttribute("X"), CultureInfo.InvariantCulture),
						int.Parse(node.GetAttribute("Y"), CultureInfo.InvariantCulture));
				}
			}
			this.m_Flow = FirstFlow(this.m_Project);
			this.m_Active = this.m_Flow;
			this.IsDirty = false;
			this.UpdateExtent();
		}

		private void OnProjectBeingSaved(object sender, ProjectCollectionEventArgs e)
		{
			// Without a writer, nothing is written and IsDirty stays as it was.
			if (e.xWriter == null)
			{
				return;
			}
			e.xWriter.WriteStartElement(LayoutTag);
			foreach (KeyValuePair<string, Point> position in this.m_Positions)
			{
				// Positions of elements no longer in the project are not written.
				if (this.m_Project.GetElement(position.Key) != null)
				{
					e.xWriter.WriteStartElement("Node");
					e.xWriter.WriteAttributeString("ID", position.Key);
					// Invariant culture, to match the int.Parse calls that read the layout back in
					// OnProjectOpened.
					e.xWriter.WriteAttributeString("X", position.Value.X.ToString(CultureInfo.InvariantCulture));
					e.xWriter.WriteAttributeString("Y", position.Value.Y.ToString(CultureInfo.InvariantCulture));
					e.xWriter.WriteEndElement();
				}
			}
			e.xWriter.WriteEndElement();
			this.IsDirty = false;
		}

		private static ContainerElement FirstFlow(ProjectCollection project)
		{
			if (project != null)
			{
				foreach (ContainerElement container in project.ContainerList)
				{
					// The first flow in ContainerList order, of either flow type.
					if (container.TypeOfContainer == ContainerType.Pfd || container.TypeOfContainer == ContainerType.ProcessFlowConcurrent)
					{
						return container;
					}
				}
			}
			return null;
		}

		#endregion

		internal void Fire(ProcessFlowEventType type, Element element, string info)
		{
			// Copied to a local so a handler removed meanwhile is not called through a null field.
			EventHandler<ProcessFlowEventArgs> handler = this.ProcessFlowEvent;
			if (handler != null)
			{
				handler(this, new ProcessFlowEventArgs(type, element, info));
			}
		}
	}
}
