/*
 * Watches two user-defaults keys through key-value observing and re-raises each change as a
 * ConfigurationChanged event that carries the key name. StartWatching registers this object as
 * observer for each key. ObserveValue logs the new value when one is supplied, then fires the
 * event. StopWatching, which also runs on explicit disposal, removes the registrations and logs a
 * failure for a key instead of throwing. Log output goes through an instance logger that is
 * created on first use.
 */
using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using AppKit;
using CoreFoundation;
using Foundation;
using Pha;
using Preferences;
using Proxy.Mono.Utility;

namespace Pha_Mac
{
	public class MdmConfigurationWatcher : NSObject
	{
		readonly string[] _keysToWatch = { "mdm_external_settings_url", "mdm_internal_settings_url" };

		public void StartWatching ()
		{
			Log.WriteInfo (ENetLogger.eTopic.Other, "Starting KVO watcher for NSUserDefaults...");

			foreach (var key in _keysToWatch)
			{
				NSUserDefaults.StandardUserDefaults.AddObserver (this, new NSString (key), NSKeyValueObservingOptions.New, IntPtr.Zero);
			}
		}

		public void StopWatching ()
		{
			Log.WriteInfo (ENetLogger.eTopic.Other, "Stopping KVO watcher for NSUserDefaults...");

			foreach (var key in _keysToWatch)
			{
				try
				{
					// Catching per key lets the remaining keys still be unregistered when one
					// removal throws, for example when StopWatching runs without a prior
					// StartWatching.
					NSUserDefaults.StandardUserDefaults.RemoveObserver (this, new NSString (key));
				}
				catch (Exception ex)
				{
					Log.WriteInfo (ENetLogger.eTopic.Other, $"Could not remove observer for key '{key}': {ex.Message}");
				}
			}
		}

		// Objective-C (and KVO) triggers this method when an observed property changes
		public override void ObserveValue (NSString keyPath, NSObject fromObject, NSDictionary change, nint context)
		{
			Log.WriteInfo (ENetLogger.eTopic.Other, $"KVO Change Detected: KeyPath: {keyPath}, FromObject: {fromObject}");

			if (change.ContainsKey (NSObject.ChangeNewKey))
			{
				var newValue = change[NSObject.ChangeNewKey];
				Log.WriteInfo (ENetLogger.eTopic.Other, $"  New Value: {newValue}");
			}

			// Fires even when the change dictionary holds no new value, so handlers get the key
			// path, for example "mdm_internal_settings_url", and must read the setting themselves.
			OnConfigurationChanged ((string)keyPath);
		}

		public event Action<string> ConfigurationChanged;

		protected virtual void OnConfigurationChanged (string key)
		{
			ConfigurationChanged?.Invoke (key);
		}

		protected override void Dispose (bool disposing)
		{
			if (disposing)
			{
				// Runs only for explicit disposal, not from finalization.
				StopWatching ();
			}
			base.Dispose (disposing);
		}

		PrxLog.InstanceLogger	instanceLogger;
		PrxLog.InstanceLogger Log
		{
			get
			{
				if (instanceLogger == null)
				{
					instanceLogger = new PrxLog.InstanceLogger (Proxy.Debug.Log, this);
				}
				return instanceLogger;
			}
		}
	}
}
