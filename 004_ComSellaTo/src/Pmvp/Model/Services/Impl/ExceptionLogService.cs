/*
 * Records exceptions in a text log under the "logs" directory and lets callers check, read or
 * delete that log, with all file access going through the located IAppFile. LogException appends
 * one record per call: a UTC timestamp, the VersionInfo text and the exception's full ToString
 * output. A null exception still creates the directory but writes nothing.
 */
#region ================================================== using =
using System;
using System.IO;
using System.Text;
using Com.SellaTo.Utils;
using Com.SellaTo.Pmvp.Model.Services;
#endregion using


namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
	public class ExceptionLogService: IExceptionLogService
	{
		#region ================================================== fields and properties =
		private const string DAO_DIR = "logs";
		private const string DAO_FILE = "exceptions.txt";
		private static readonly string DAO_FILE_PATH = Path.Combine (DAO_DIR, DAO_FILE);
		/// <summary>
		/// Resolved once for the type and shared by all instances.
		/// </summary>
		private static readonly VersionInfo s_VersionInfo = AppServiceLocator.Instance.GetImpl<VersionInfo> ();
		private readonly IAppFile m_AppFile = AppServiceLocator.Instance.GetImpl<IAppFile> ();

		public bool HasExceptionLog
		{
			get { return m_AppFile.FileExists (DAO_FILE_PATH); }
		}
		#endregion fields and properties

		#region ================================================== methods =

		/// <summary>Opens file append mode every time, closes after each write.</summary>
		public virtual void LogException (Exception ex)
		{
			m_AppFile.CreateDirectoryIfNotExists (DAO_DIR);

			if (ex != null)
				m_AppFile.FileAppendText (DAO_FILE_PATH, sw =>
				{
					// The timestamp is 24-hour time with no zone marker, so readers must know it
					// is UTC.
					sw.WriteLine (DateTime.UtcNow.ToString ("yyyy-MM-dd HH:mm:ss"));
					sw.WriteLine (s_VersionInfo.ToString ());
					sw.WriteLine (ex.ToString ());
					sw.Flush ();
					sw.Close ();
				});
		}

		public void DeleteExceptionLog ()
		{
			if (m_AppFile.FileExists (DAO_FILE_PATH))
				m_AppFile.FileDelete (DAO_FILE_PATH);
		}


		public string GetExceptionLog ()
		{
			string ret = null;

			// The stream is decoded as UTF-8 inside the callback; if the callback never runs, null
			// is returned.
			m_AppFile.FileOpenRead (DAO_FILE_PATH, s =>
				{
					ret = s.ToString (Encoding.UTF8);
				});

			return ret;
		}
		#endregion methods
	}
}
