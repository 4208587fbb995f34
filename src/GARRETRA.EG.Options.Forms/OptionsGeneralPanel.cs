/*
 * Builds the General page of the Options dialog from a static table of option names, labels and,
 * for numbers, ranges. Each name is looked up by reflection on EGOptions, and the property's type
 * decides the editor: a check box, a number box, a drop-down list or a text box. The editors are
 * kept in a map keyed by property, which Apply reads to choose how each value is read back.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace GARRETRA.EG.Options.Forms
{
	/// <summary>
	/// The General page of the Options dialog: one control per option, filled from the
	/// options it is given; <see cref="Apply"/> writes the edited values back.
	/// </summary>
	public class OptionsGeneralPanel : UserControl
	{
		/// <summary>The options on the page: property, label, and for numbers the range.</summary>
		private static readonly object[][] s_Fields =
		{
			new object[] { "AutoDisplayData", "Open data, tasks and notes when they are added" },
			new object[] { "AutoDisplayGeneratedDataOrResults", "Open the data and results a run produces" },
			new object[] { "ReplaceResults", "Replace the results of a rerun" },
			new object[] { "DefaultResultFormat", "Result format shown first" },
			new object[] { "ResultsSizeThreshold", "Open results larger than (MB) outside the program", 1, 100000 },
			new object[] { "OpenImportableData", "Opening a data file" },
			new object[] { "ShowColAsLabels", "Show column labels instead of names" },
			new object[] { "DisplayColumnAlphaOrder", "List columns in alphabetical order" },
			new object[] { "MaxMRUItems", "Number of recent projects and programs", 1, 20 },
			new object[] { "ProjectNameInSaveAs", "Start export file names with the project name" },
			new object[] { "EnableProjectLogForNewProjects", "Keep a project log in new projects" },
			new object[] { "ProjectRecoveryEnabled", "Save a recovery copy of the open project" },
			new object[] { "ProjectRecoveryInterval", "Minutes between recovery copies", 1, 1440 },
			new object[] { "ProjectRecoveryPath", "Recovery folder" },
			new object[] { "CredentialPersistMode", "Keep server passwords" },
			new object[] { "InsertGARRETRACodeOnServerConnect", "Run code when connecting to a server" },
			new object[] { "OnServerConnectGARRETRACode", "Code run when connecting" }
		};

		private readonly EGOptions m_Options;
		/// <summary>
		/// The only link between a control and its option; Apply and EditorOf both read it.
		/// </summary>
		private readonly Dictionary<PropertyInfo, Control> m_Editors = new Dictionary<PropertyInfo, Control>();

		/// <summary>
		/// Creates the page showing the options.
		/// </summary>
		public OptionsGeneralPanel(EGOptions options)
		{
			if (options == null)
			{
				throw new ArgumentNullException("options");
			}
			m_Options = options;
			Text = "General";

			TableLayoutPanel table = new TableLayoutPanel();
			table.ColumnCount = 2;
			table.Dock = DockStyle.Fill;
			table.AutoScroll = true;
			table.Padding = new Padding(8);
			foreach (object[] field in s_Fields)
			{
				// Each name in s_Fields must be a public property of EGOptions, or property is
				// null and CreateEditor fails on it.
				PropertyInfo property = typeof(EGOptions).GetProperty((string)field[0]);
				Control editor = CreateEditor(property, field);
				m_Editors.Add(property, editor);
				// A check box carries its own text and spans both columns; every other editor gets
				// a label in the first column, so each row fills both columns.
				if (editor is CheckBox)
				{
					editor.Text = (string)field[1];
					table.Controls.Add(editor);
					table.SetColumnSpan(editor, 2);
				}
				else
				{
					Label label = new Label();
					label.Text = (string)field[1];
					label.AutoSize = true;
					label.Anchor = AnchorStyles.Left;
					table.Controls.Add(label);
					table.Controls.Add(editor);
				}
			}
			Controls.Add(table);
			Size = new System.Drawing.Size(560, 480);
		}

		/// <summary>
		/// Writes the edited values into the options (each change raises the options' event).
		/// </summary>
		public void Apply()
		{
			foreach (KeyValuePair<PropertyInfo, Control> pair in m_Editors)
			{
				object value;
				if (pair.Value is CheckBox)
				{
					value = ((CheckBox)pair.Value).Checked;
				}
				else if (pair.Value is NumericUpDown)
				{
					// The decimal is cast back to int because the options are int properties; the
					// ranges in s_Fields keep it well inside int.
					value = (int)((NumericUpDown)pair.Value).Value;
				}
				else if (pair.Value is ComboBox)
				{
					// SelectedItem holds one of the boxed enum values added in CreateEditor, so
					// SetValue gets the property's own type.
					value = ((ComboBox)pair.Value).SelectedItem;
				}
				else
				{
					// Only string options reach this branch, as TextBox editors.
					value = pair.Value.Text;
				}
				pair.Key.SetValue(m_Options, value, null);
			}
		}

		/// <summary>The control that edits the option.</summary>
		internal Control EditorOf(string option)
		{
			// Throws for an option that is not on the page.
			return m_Editors[typeof(EGOptions).GetProperty(option)];
		}

		private Control CreateEditor(PropertyInfo property, object[] field)
		{
			object value = property.GetValue(m_Options, null);
			Type type = property.PropertyType;
			if (type == typeof(bool))
			{
				CheckBox check = new CheckBox();
				check.AutoSize = true;
				check.Checked = (bool)value;
				return check;
			}
			// An int option needs its minimum and maximum at field[2] and field[3]; MaxMRUItems,
			// for example, gets 1 to 20.
			if (type == typeof(int))
			{
				NumericUpDown number = new NumericUpDown();
				number.Minimum = (int)field[2];
				number.Maximum = (int)field[3];
				// Setting Value outside Minimum and Maximum throws, so the stored value is clamped
				// first: a stored 50 for MaxMRUItems shows as 20, and Apply then writes 20.
				number.Value = Math.Max(number.Minimum, Math.Min(number.Maximum, (int)value));
				return number;
			}
			if (type.IsEnum)
			{
				ComboBox combo = new ComboBox();
				combo.DropDownStyle = ComboBoxStyle.DropDownList;
				foreach (object item in Enum.GetValues(type))
				{
					combo.Items.Add(item);
				}
				combo.SelectedItem = value;
				return combo;
			}
			TextBox text = new TextBox();
			text.Width = 260;
			text.Text = (string)value;
			// Only the connect code gets a taller, scrolling box.
			if (property.Name == "OnServerConnectGARRETRACode")
			{
				text.Multiline = true;
				text.Height = 60;
				text.ScrollBars = ScrollBars.Vertical;
			}
			return text;
		}
	}
}
