/*
 * Wraps one log4net logger named PackageManager in a single shared instance. Write formats each
 * entry as the header, the message and the calling method's name, then maps the header to a log
 * level. ERROR goes to error; STATUS, MESSAGE and TRANSFER go to info; everything else goes to
 * debug. A lock serializes writes from different threads.
 */
using log4net;

namespace PackageManager
{
	public sealed class PMLog
	{
		private static readonly PMLog logger = new PMLog();
		private static readonly ILog log = LogManager.GetLogger("PackageManager");

		private static object locker = new object(); 

		private PMLog()
		{
		}

		public static PMLog Logger
		{
				get { return logger; }
		}

		public void Write(MessageHeader type, string message, string functionName)
		{
			lock (locker)
			{
			string logMessage = string.Format("{0}: {1}: {2}", type, message, functionName);

			switch (type)
			{

				case MessageHeader.ERROR:
					log.Error(logMessage);
					break;

				case MessageHeader.MESSAGE:
					log.Info(logMessage);
					break;

				case MessageHeader.MODEM:
					log.Debug(logMessage);
					break;

				case MessageHeader.STATUS:
					log.Info(logMessage);
					break;

				case MessageHeader.TEST:
					log.Debug(logMessage);
					break;

				case MessageHeader.DEBUG:
					log.Debug(logMessage);
					break;

				case MessageHeader.TRACE:
					log.Debug(logMessage);
					break;

				case MessageHeader.TRANSFER:
					log.Info(logMessage);
					break;

				default:
					log.Debug(logMessage);
					break;
			}
			}
		}
	}
}
