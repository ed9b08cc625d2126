/*
 * Creates one shared Settings instance on first read of Value, checking twice under a lock.
 */
using System.Configuration;
using System.Threading;

namespace ChangePassword1.Properties
{
	public class Settings : ApplicationSettingsBase
	{
		public static Settings Value
		{
			get
			{
				if (m_Value == null)
				{
					Monitor.Enter(m_SyncObject);
					try
					{
						// Rechecks inside the lock so two threads that both saw null create only
						// one instance.
						if (m_Value == null)
						{
							m_Value = new Settings();
						}
					}
					finally
					{
						Monitor.Exit(m_SyncObject);
					}
				}
				return m_Value;
			}
		}
		
		private static object m_SyncObject = new object();
		
		private static Settings m_Value;
	}
}
