// Stand-in for the maker's GARRETRA.Shared library: TaskTemplateUtilities, the task templates folder and the template
// manager's notifications (raised by TemplateManager).
using System;
using System.IO;
using GARRETRA.EG.Controls;

namespace GARRETRA.Shared
{
	/// <summary>
	/// The task templates (*.ctt files) kept in <see cref="TaskTemplatesDirectory"/> and its category sub-folders.
	/// </summary>
	public static class TaskTemplateUtilities
	{
		/// <summary>The extension of task template files.</summary>
		public const string TemplateExtension = ".ctt";

		/// <summary>The full path of the template whose task is being launched; empty otherwise.</summary>
		public static string TemplateName { get; set; }

		/// <summary>The folder of the task templates (created when missing).</summary>
		public static string TaskTemplatesDirectory
		{
			get { return Directory.CreateDirectory(Path.Combine(SharedEnvironment.ApplicationDataFolder, "Task Templates")).FullName; }
		}

		/// <summary>The template manager asks the host to make a template from a task of the project.</summary>
		public static event EventHandler CreateTemplateBasedOnTaskInProject;

		/// <summary>The host is asked to open the template manager.</summary>
		public static event EventHandler OpenTemplateManager;

		/// <summary>The template manager asks to be reopened after the task launched from it.</summary>
		public static event EventHandler SetTemplateManager;

		/// <summary>Templates were added, changed or removed.</summary>
		public static event EventHandler TemplateFolderModified;

		/// <summary>The template manager asks whether the user may use a template's task.</summary>
		public static event TaskAuthorizationEventHandler IsTemplateAuthorized;

		/// <summary>Raises CreateTemplateBasedOnTaskInProject.</summary>
		internal static void OnCreateTemplateBasedOnTaskInProject()
		{
			CreateTemplateBasedOnTaskInProject?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Raises SetTemplateManager.</summary>
		internal static void OnSetTemplateManager()
		{
			SetTemplateManager?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Raises TemplateFolderModified.</summary>
		internal static void OnTemplateFolderModified()
		{
			TemplateFolderModified?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>Asks IsTemplateAuthorized whether the user may use the task of that CLSID (unanswered: no).</summary>
		internal static bool OnIsTemplateAuthorized(string clsid)
		{
			TaskAuthorizationEventArgs e = new TaskAuthorizationEventArgs(clsid);
			IsTemplateAuthorized?.Invoke(e);
			return e.Authorized;
		}

		/// <summary>The category folders (full paths) of the templates folder.</summary>
		public static void EnumerateTemplateCategories(out string[] categories)
		{
			categories = Directory.GetDirectories(TaskTemplatesDirectory);
			Array.Sort(categories, StringComparer.CurrentCultureIgnoreCase);
		}

		/// <summary>The template files (full paths) of a folder.</summary>
		public static void EnumerateTemplatesFullPath(string folder, out string[] templateFiles)
		{
			templateFiles = Directory.Exists(folder) ? Directory.GetFiles(folder, "*" + TemplateExtension) : new string[0];
			Array.Sort(templateFiles, StringComparer.CurrentCultureIgnoreCase);
		}
	}
}
