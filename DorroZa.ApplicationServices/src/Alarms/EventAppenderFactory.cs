/*
 * Holds the services shared by every event appender and creates one EventAppender per project on
 * request. Null dependencies are rejected once, at construction. The project is passed straight
 * through to the EventAppender constructor, which checks it and immediately counts the records in
 * that project's event CSV file. Because of that count, Create performs file I/O.
 */
using System;
using log4net;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.Alarms
{
	public class EventAppenderFactory : IEventAppenderFactory
	{
		private readonly ICsvIo m_csvIo;
		private readonly IFileSystemService m_fileSystemService;
		private readonly ILog m_log;
		private readonly ITimeProvider m_timeProvider;

		public EventAppenderFactory( ICsvIo csvIo, IFileSystemService fileSystemService, ILog log,
			ITimeProvider timeProvider )
		{
			if( csvIo == null ) throw new ArgumentNullException( nameof( csvIo ) );
			if( fileSystemService == null ) throw new ArgumentNullException( nameof( fileSystemService ) );
			if( log == null ) throw new ArgumentNullException( nameof( log ) );
			if( timeProvider == null ) throw new ArgumentNullException( nameof( timeProvider ) );

			m_csvIo = csvIo;
			m_fileSystemService = fileSystemService;
			m_log = log;
			m_timeProvider = timeProvider;
		}

		public IEventAppender Create( IProject project )
		{
			// Each call returns a new appender with its own record count.
			return new EventAppender( m_csvIo, project, m_fileSystemService, m_log, m_timeProvider );
		}
	}
}
