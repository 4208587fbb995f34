using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GARRETRA.EG.JalraLin.Tests.MainWindowJobs
{
	/// <summary>
	/// The main window, started once through the program's own start (App.Start) for all the job tests,
	/// with the start-up work that waits for the first idle moment done. A dialog opened modally while a
	/// test runs is answered by <see cref="AnswerDialog"/> (by default Cancel) and its title recorded in
	/// <see cref="ClosedDialogs"/>, so a test never hangs.
	/// </summary>
	public sealed class MainWindow : IDisposable
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		private readonly Timer m_DialogCloser = new Timer();

		public MainWindow()
		{
			// Mono's ConfigurationManager reads the test host's own configuration (and makes AppSettings anew at each
			// read): point it at the program's (src/App.config, e.g. EnableClipboardChain), as the program has it.
			object configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// This must happen before App.Start so that the settings read at start-up come from
			// the program's file.
			configSystem.GetType().GetField("cfg", Members).SetValue(configSystem, System.Configuration.ConfigurationManager.OpenExeConfiguration(typeof(App).Assembly.Location));
			// Mono's file dialog falls back to the Desktop when the folder it last showed is gone, and without a
			// Desktop answers Open with a nested message box that no dialog answer reaches: give it one.
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
			Form = App.Start(new[] { "/noprofile" });
			// Xvfb has no window manager to maximize the window: give it a screen's size, as maximized.
			Form.WindowState = FormWindowState.Normal;
			Form.Bounds = new System.Drawing.Rectangle(0, 0, 1200, 850);
			Form.Show();
			m_DialogCloser.Interval = 300;
			m_DialogCloser.Tick += CloseModalDialogs;
			m_DialogCloser.Start();
			// Mono's DoEvents raises no Idle event: do the first-idle work as the message loop would.
			Call("HandleFirstApplicationIdle", null, EventArgs.Empty);
			Pump();
		}

		/// <summary>The main window.</summary>
		public MainForm Form { get; private set; }

		/// <summary>The titles of the modal dialogs closed while the tests ran (a test clears it as it needs).</summary>
		public List<string> ClosedDialogs { get; } = new List<string>();

		/// <summary>Fills in a modal dialog and gives the button to close it with; null: Cancel.</summary>
		public Func<Form, DialogResult> AnswerDialog { get; set; }

		/// <summary>The project open in the window.</summary>
		public GARRETRA.EG.ProjectElements.ProjectCollection Project
		{
			get { return Field<GARRETRA.EG.ProjectElements.ProjectCollection>("project"); }
		}

		/// <summary>Starts a test from a new project ("No" to saving the one before), with no dialog answered or recorded.</summary>
		public void NewProject()
		{
			AnswerDialog = f => DialogResult.No;
			Call("OpenNewProject");
			AnswerDialog = null;
			ClosedDialogs.Clear();
		}

		/// <summary>Makes a metadata profile of this machine the active one (false: no profile), answering the window's question.</summary>
		public void ConnectProfile(bool connect)
		{
			GARRETRA.EG.SDS.Metadata.MetadataConfiguration profiles = GARRETRA.EG.SDS.Model.MetadataHelper.Broker.MetadataConfiguration;
			AnswerDialog = f => DialogResult.OK;
			// Changing the provider makes the window ask its question; Pump lets it come up while
			// the answer is still OK.
			profiles.SetActiveProvider(connect ? new GARRETRA.EG.SDS.Metadata.Provider("Jobs", "localhost", 8561, "me") : profiles.Providers[GARRETRA.EG.SDS.Metadata.NullProvider.NullProviderName]);
			Pump();
			AnswerDialog = null;
		}

		/// <summary>The controls of that kind under <paramref name="root"/>, at any depth.</summary>
		public static IEnumerable<T> All<T>(Control root) where T : Control
		{
			foreach (Control child in root.Controls)
			{
				if (child is T)
					yield return (T)child;
				foreach (T inner in All<T>(child))
					yield return inner;
			}
		}

		/// <summary>Clicks the button of the dialog that reads <paramref name="text"/> (without the '&amp;') and gives the result it sets.</summary>
		public static DialogResult Press(Form dialog, string text)
		{
			All<Button>(dialog).First(b => b.Text.Replace("&", string.Empty) == text).PerformClick();
			// A button that sets no result counts as Cancel.
			return dialog.DialogResult == DialogResult.None ? DialogResult.Cancel : dialog.DialogResult;
		}

		/// <summary>
		/// In an open dialog, opens each folder of the path that it lists (it may start in a remembered one), then chooses
		/// the path's last item; gives the result it sets.
		/// </summary>
		public static DialogResult Choose(Form dialog, params string[] path)
		{
			DialogResult result = DialogResult.Cancel;
			foreach (string name in path)
			{
				// A name not listed is skipped, so a path may name folders the dialog has already
				// passed. The result is the last OK pressed, Cancel when no name was found.
				ListViewItem item = All<ListView>(dialog).Single().Items.Cast<ListViewItem>().SingleOrDefault(i => i.Text == name);
				if (item != null)
				{
					item.Selected = true;
					result = Press(dialog, "OK");
				}
			}
			return result;
		}

		/// <summary>Lets the window handle what is queued (events, idle work, jobs ending).</summary>
		public void Pump()
		{
			// Thirty rounds of 10 ms, about 300 ms, so at least one tick of the dialog closer
			// (Interval 300) falls inside a pump.
			for (int i = 0; i < 30; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>Pumps until the condition holds (or the time is out), then says whether it holds.</summary>
		public bool PumpUntil(Func<bool> condition, int seconds = 20)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!condition() && DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
			// Checked once more so a condition met right at the deadline still counts.
			return condition();
		}

		/// <summary>A field of the main window (a menu item, a view, the project...).</summary>
		public T Field<T>(string name)
		{
			return (T)typeof(MainForm).GetField(name, Members).GetValue(Form);
		}

		/// <summary>Calls a member of the main window as its own handlers do.</summary>
		public object Call(string name, params object[] args)
		{
			foreach (MethodInfo method in typeof(MainForm).GetMethods(Members))
			{
				// The first method with that name and number of arguments wins; overloads with the
				// same count are told apart only by reflection order.
				if (method.Name == name && method.GetParameters().Length == args.Length)
				{
					return method.Invoke(method.IsStatic ? null : Form, args);
				}
			}
			// Raised when no member has that name and argument count.
			throw new MissingMethodException("MainForm", name);
		}

		/// <summary>Clicks a menu or tool bar item of the main window, as the user does.</summary>
		public void Click(string itemField)
		{
			Field<ToolStripItem>(itemField).PerformClick();
			Pump();
		}

		/// <summary>Opens the menus above a menu item (their DropDownOpening refreshers run), then clicks it, as the user does.</summary>
		public void ClickMenu(string itemField)
		{
			Stack<ToolStripItem> menus = new Stack<ToolStripItem>();
			// The stack turns the chain around, so the outermost menu opens first.
			for (ToolStripItem owner = Field<ToolStripItem>(itemField).OwnerItem; owner != null; owner = owner.OwnerItem)
				menus.Push(owner);
			foreach (ToolStripItem menu in menus)
				typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", Members).Invoke(menu, new object[] { EventArgs.Empty });
			Click(itemField);
		}

		/// <summary>The item that reads <paramref name="text"/> of the context menu the project tree or the process flow shows for the element (null when there is none).</summary>
		public static ToolStripItem ContextItem(Control view, GARRETRA.EG.ProjectElements.Element element, string text)
		{
			GARRETRA.EG.Controls.ProcessFlowCanvas canvas = view as GARRETRA.EG.Controls.ProcessFlowCanvas;
			if (canvas != null)
				canvas.ActiveElement = element;
			// The canvas builds its menu from ActiveElement, set above; the tree takes the element
			// as an argument.
			ContextMenuStrip menu = (ContextMenuStrip)view.GetType().GetMethod("BuildContextMenu", Members).Invoke(view, canvas != null ? new object[0] : new object[] { element });
			return menu.Items.Cast<ToolStripItem>().SingleOrDefault(i => i.Text.Replace("&", string.Empty) == text);
		}

		/// <summary>The text a message box shows (Mono's message box paints it rather than holding it in a label).</summary>
		public static string MessageOf(Form box)
		{
			FieldInfo text = box.GetType().GetField("msgbox_text", Members);
			// Without Mono's field, the box's own Text is used.
			return text == null ? box.Text : (string)text.GetValue(box);
		}

		private void CloseModalDialogs(object sender, EventArgs e)
		{
			// Answering a dialog closes it and changes OpenForms, so the loop runs over a copy.
			foreach (Form form in new List<Form>(Application.OpenForms.Cast<Form>()))
			{
				if (form.Modal)
				{
					ClosedDialogs.Add(form.Text);
					// A dialog shown on a thread of its own (a login asked for a worker) is answered on that thread.
					Action answer = () => form.DialogResult = AnswerDialog == null ? DialogResult.Cancel : AnswerDialog(form);
					if (form.InvokeRequired)
						form.Invoke(answer);
					else
						answer();
				}
			}
		}

		public void Dispose()
		{
			// Closing asks to save the project's changes: No.
			AnswerDialog = f => DialogResult.No;
			Form.Close();
			// Then the program ends, as Application.Exit does once the window is closed.
			Call("OnApplicationExit", null, EventArgs.Empty);
			m_DialogCloser.Dispose();
			Form.Dispose();
			// The program's window lives as long as the program; the other tests go on in this process, so
			// its handlers leave the events of the program's shared objects (static, or held statically).
			foreach (Type type in typeof(MainForm).Assembly.GetTypes())
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Static fields of an open generic type can't be read, so such types are
					// skipped.
					if (!type.ContainsGenericParameters)
						Unhook(field, null, 2);
				}
			}
		}

		private void Unhook(FieldInfo field, object owner, int depth)
		{
			object value = field.GetValue(owner);
			Delegate handlers = value as Delegate;
			if (handlers != null)
			{
				foreach (Delegate handler in handlers.GetInvocationList())
				{
					if (handler.Target == Form)
						handlers = Delegate.Remove(handlers, handler);
				}
				// The shortened chain is written back, since removing a delegate builds a new one
				// rather than changing the one the field holds.
				field.SetValue(owner, handlers);
			}
			else if (value != null && depth > 0 && value.GetType().Assembly == typeof(MainForm).Assembly && !(value is Control))
			{
				foreach (FieldInfo inner in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					Unhook(inner, value, depth - 1);
			}
		}
	}

	/// <summary>
	/// xUnit makes one MainWindow for every test class in this collection and disposes it after the
	/// last one.
	/// </summary>
	[CollectionDefinition("Main window")]
	public class MainWindowCollection : ICollectionFixture<MainWindow>
	{
	}
}
