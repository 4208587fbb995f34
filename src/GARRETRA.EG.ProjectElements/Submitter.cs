using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using GARRETRA.EG.Controls.StyleEditor;
using GARRETRA.EG.JobManagement;
using GARRETRA.EG.Options;
using GARRETRA.Shared.Parameters;
using log4net;

namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Runs elements of a project: one job per runnable element through the job manager; when a job
	/// ends, its log becomes the element's Log element, its result files the element's results, and the
	/// element's views are told to refresh.
	/// </summary>
	public static class Submitter
	{
		private static readonly ILog _logger = LogManager.GetLogger(typeof(Submitter));

		/// <summary>
		/// Runs the items of the list in order. Shortcuts run the task they point to; a stored process
		/// runs its code under the task it was made from. When promptForParameters is set, the project asks
		/// for the values of the parameters first and nothing runs if that is cancelled.
		/// Returns the jobs submitted.
		/// </summary>
		/// <exception cref="JobException">A job could not be queued (e.g. its element is already running).</exception>
		public static IList<Job> Submit(IList<ProcessObject> processList, ProjectCollection project, bool promptForParameters)
		{
			if (processList == null)
			{
				throw new ArgumentNullException("processList");
			}
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			List<KeyValuePair<Element, SubmitableElement>> runs = new List<KeyValuePair<Element, SubmitableElement>>();
			foreach (ProcessObject processObject in processList)
			{
				Element target = processObject.Runnable as Element;
				ShortCutToElement shortcut = target as ShortCutToElement;
				if (shortcut != null)
				{
					target = shortcut.ReferenceElement;
				}
				SubmitableElement runner = target as SubmitableElement;
				StoredProcess storedProcess = target as StoredProcess;
				if (storedProcess != null)
				{
					runner = storedProcess.GetParent() as SubmitableElement;
					if (runner == null)
					{
						project.ShowMessage(string.Format(CultureInfo.CurrentCulture,
							"The stored process '{0}' cannot run here: it was not made from a task of this project.", storedProcess.Label), MessageBoxIcon.Warning);
						continue;
					}
				}
				if (runner != null && !runner.IsDisposed)
				{
					runs.Add(new KeyValuePair<Element, SubmitableElement>(target, runner));
				}
			}
			List<Job> jobs = new List<Job>();
			if (runs.Count == 0 || (promptForParameters && !project.ResolveParameters(runs.ConvertAll(r => r.Key))))
			{
				return jobs;
			}
			foreach (KeyValuePair<Element, SubmitableElement> run in runs)
			{
				try
				{
					run.Value.PrepareRun();
				}
				catch (Exception ex)
				{
					_logger.Warn("Submit() - the local step of '" + run.Key.Label + "' failed", ex);
					project.ApplyRunLog(run.Key, "ERROR: " + ex.Message, true);
					continue;
				}
				StoredProcess storedProcess = run.Key as StoredProcess;
				string code = storedProcess != null ? storedProcess.GetCode() : run.Value.SubmitString;
				jobs.Add(SubmitJob(run.Key, run.Value, code, project));
			}
			return jobs;
		}

		/// <summary>Runs the selected part of a program's code; the log goes to the program.</summary>
		/// <exception cref="JobException">The job could not be queued (e.g. the program is already running).</exception>
		public static Job SubmitSelected(CodeTask codeTask, ProjectCollection project, string selectedCode)
		{
			if (codeTask == null)
			{
				throw new ArgumentNullException("codeTask");
			}
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			return SubmitJob(codeTask, codeTask, selectedCode, project);
		}

		private static Job SubmitJob(Element target, SubmitableElement runner, string code, ProjectCollection project)
		{
			Job job = new WorkspaceJob(runner, WithParameterValues(project, code));
			job.Finished += delegate { OnJobFinished(job, target, project); };
			SetRunning(target, runner, true);
			try
			{
				JobManager.Submit(job);
			}
			catch
			{
				SetRunning(target, runner, false);
				throw;
			}
			_logger.InfoFormat("Submit() - '{0}' queued on server '{1}'", target.Label, job.ServerName);
			return job;
		}

		/// <summary>
		/// The code preceded by a %let statement for each project parameter it refers to, so that the
		/// values the user gave are the ones the code sees, and by the ODS statement that gives its HTML
		/// results the default style (Tools > Style Manager).
		/// </summary>
		internal static string WithParameterValues(ProjectCollection project, string code)
		{
			StringBuilder prologue = new StringBuilder();
			foreach (string name in SubmitableElement.FindParameterNames(code))
			{
				ParameterWrapper parameter = project.Parameters.Parameter(name);
				if (parameter != null)
				{
					prologue.AppendFormat(CultureInfo.InvariantCulture, "%let {0}={1};", parameter.Name, parameter.Value ?? parameter.DefaultValue).AppendLine();
				}
			}
			StyleInfo style = StyleFinder.Create().FindStyleByName(EGOptions.Instance.HtmlStyleName);
			if (style != null)
			{
				prologue.AppendFormat("ods html stylesheet=(url=\"{0}\");", style.Url).AppendLine();
			}
			return prologue.Append(code ?? string.Empty).ToString();
		}

		private static void SetRunning(Element target, SubmitableElement runner, bool running)
		{
			runner.IsRunning = running;
			StoredProcess storedProcess = target as StoredProcess;
			if (storedProcess != null)
			{
				storedProcess.IsRunning = running;
			}
		}

		/// <summary>Applies the end of a job to the project (on the thread that submitted it).</summary>
		internal static void OnJobFinished(Job job, Element target, ProjectCollection project)
		{
			SubmitableElement runner = job.Element;
			if (target.IsDisposed || !project.ContainsElement(target))
			{
				SetRunning(target, runner, false);
				_logger.InfoFormat("OnJobFinished() - '{0}' left the project before its job ended", target.Label);
				return;
			}
			string log = job.Log ?? string.Empty;
			bool failed = false;
			if (job.Error != null)
			{
				failed = true;
				log += (log.Length > 0 ? Environment.NewLine : string.Empty) + "ERROR: " + job.Error.Message;
			}
			else if (job.IsCancelled)
			{
				log += (log.Length > 0 ? Environment.NewLine : string.Empty) + "NOTE: The job was cancelled.";
			}
			else if (log.IndexOf(Environment.NewLine + "ERROR", StringComparison.Ordinal) >= 0 || log.StartsWith("ERROR", StringComparison.Ordinal))
			{
				failed = true;
			}
			runner.HasSubmitError = job.Error != null;
			if (job.Error == null && !job.IsCancelled)
			{
				project.ApplyRunResults(target, job.ResultFiles);
			}
			project.ApplyRunLog(target, log, failed);
			SetRunning(target, runner, false);
		}
	}
}
