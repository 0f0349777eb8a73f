/*
 * Keeps one process-wide set of listeners and routes string-named commands and notifications to
 * them. Commands go to listeners in registration order until one claims them. Notifications reach
 * every listener that was registered when dispatch began. Each list is guarded by locking on the
 * list itself.
 */
using MivoLin.Core;
using System;

using System.Collections;

namespace MivoLin.MultiMedia
{
	public class EventManager
	{
		#region StaticAccessors
		private static EventManager singleton = new EventManager();
		public static EventManager GetInstance()
		{
			return singleton;
		}

		#endregion

		public interface IEventCommandListener
		{
			bool HandleCommand(string command, object args);
		}

		public interface IEventNotificationListerner
		{
			void Notify(string eventName, object args);
		}


		ArrayList commandHandlers = new ArrayList();
		ArrayList notifyListeners = new ArrayList();

		private EventManager()
		{
		}

		public void AddCommandListener(IEventCommandListener commandListner)
		{
			lock (commandHandlers)
			{
				commandHandlers.Add(commandListner);
			}
		}


		public void AddNotifyListener(IEventNotificationListerner notifyListner)
		{
			lock (notifyListeners)
			{
				notifyListeners.Add(notifyListner);
			}
		}

		public void RemoveNotifyListener(IEventNotificationListerner notifyListner)
		{
			lock (notifyListeners)
			{
				notifyListeners.Remove(notifyListner);
			}

		}

		public void RemoveCommandListener(IEventCommandListener commandListner)
		{
			lock (commandHandlers)
			{
				commandHandlers.Remove(commandListner);
			}

		}

		/// <summary>
		/// Asks each command listener in registration order and stops at the first that returns
		/// true. Returns false when no listener claims the command or none are registered. The lock
		/// is held for the whole time the listeners run.
		/// </summary>
		public bool HandleCommand(string command, object args)
		{
			lock (commandHandlers)
			{
				foreach (IEventCommandListener listner in commandHandlers)
				{
					if (listner.HandleCommand(command, args) == true)
					{
						return true;
					}
				}
			}
			return false;
		}

		public void Notify(string eventName, object args)
		{
			ArrayList listeners;
			lock (notifyListeners)
			{
				// Dispatch runs over a copy, so listeners can add or remove themselves during
				// Notify without changing the list being enumerated.
				listeners = (ArrayList)notifyListeners.Clone();
			}
			foreach (IEventNotificationListerner listner in listeners)
			{
                try
                {
                    listner.Notify(eventName, args);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error processing Notify: " + ex.ToString());
                }
			}
		}
	}
}
