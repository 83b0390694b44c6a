/*
 * Writes logged alarm events as CSV records to AlarmEvents.csv in the project's data directory.
 * When that file reaches the configured line count, it is moved out to the export directory. The
 * record count is read from the existing file once at construction and then tracked in memory, so
 * Append never recounts the file. The move renames the whole file under a timestamp-based name. A
 * failed move is logged and the count is kept, so the move is tried again on the next append.
 */
using System;
using System.IO;
using log4net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Alarms
{
	public class EventAppender : IEventAppender
	{
		private readonly ICsvIo m_csvIo;
		private readonly IFileSystemService m_fileSystemService;
		private readonly ILog m_log;
		private readonly ITimeProvider m_timeProvider;
		private readonly IProject m_project;
		/// <summary>
		/// Number of records in the current CSV file. It is reset only after a successful move.
		/// </summary>
		private int m_recordCount;

		public EventAppender( ICsvIo csvIo, IProject project, IFileSystemService fileSystemService, ILog log, 
			ITimeProvider timeProvider )
		{
			if( csvIo == null ) throw new ArgumentNullException( nameof( csvIo ) );
			if( project == null ) throw new ArgumentNullException( nameof( project ) );
			if( fileSystemService == null ) throw new ArgumentNullException( nameof( fileSystemService ) );
			if( log == null ) throw new ArgumentNullException( nameof( log ) );
			if( timeProvider == null ) throw new ArgumentNullException( nameof( timeProvider ) );

			m_csvIo = csvIo;
			m_fileSystemService = fileSystemService;
			m_log = log;
			m_timeProvider = timeProvider;
			m_project = project;

			// Starts from the records already on disk, so a restart continues toward the same move
			// threshold.
			m_recordCount = m_csvIo.CountRecords( EventCsvFilePath );
		}

		public void Append( Event @event )
		{
			m_csvIo.Append( EventCsvFilePath, @event.TextualRepresentation );
			m_recordCount++;

			// The limit is read from settings on every call, so a changed setting applies to the
			// next append. For example, with a limit of 1000, the append that brings the count to
			// 1000 triggers the move.
			int linesPerCsvFile = m_project.Settings.AlarmMonitoring.EventLogging.LinesPerCsvFile; 
			if( m_recordCount >= linesPerCsvFile )
			{
				string newCsvFilePath = MakeNewCsvFilePath();
				try
				{
					m_fileSystemService.MoveFile( EventCsvFilePath, newCsvFilePath ); // when completed, the existing log file will be gone
					// On failure the count stays at or above the limit, so every later append
					// tries the move again.
					m_recordCount = 0;
				}
				catch( Exception ex )
				{
					m_log.ErrorFormat( "Failed to move alarm event log to directory {0}: {1}", Path.GetDirectoryName( newCsvFilePath ), ex );
				}
			}
		}

		#region Helpers

		private string EventCsvFilePath
		{
			get { return Path.Combine( m_project.DataDirectory, "AlarmEvents.csv" ); }
		}

		private string MakeNewCsvFilePath()
		{
			// The file name carries the provider's current time down to the second, in
			// yyyy-MM-dd_HHmmss form.
			string fileName = string.Format( "Events-{0}.csv", m_timeProvider.Now.ToString( "yyyy-MM-dd_HHmmss" ) );
			return Path.Combine( m_project.Settings.AlarmMonitoring.EventLogging.ExportDirectoryPath, fileName );
		}

		#endregion
	}
}
