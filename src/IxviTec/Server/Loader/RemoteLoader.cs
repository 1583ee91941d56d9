/*
 * Runs inside the plugin AppDomain, or inside the host domain when no separate one is used, and
 * keeps a table from serial number strings to device types. Types enter the table through
 * RegisterDeviceExtension or through the fixed type in ScanAssembly, keyed by every serial number
 * in their DeviceAttribute. Lookups create a new device instance on each call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using IxviTec.Client;

namespace IxviTec.Server.Loader
{
	internal class RemoteLoader : MarshalByRefObject
	{
		/// <summary>
		/// A later type registered under the same serial number replaces the earlier one.
		/// </summary>
		private IDictionary<string, Type> loadedTypes;

		public RemoteLoader(string pluginAppDomainConfigFile)
		{
			loadedTypes = new Dictionary<string, Type>();

			if (pluginAppDomainConfigFile != null)
			{
				RemotingConfiguration.Configure(pluginAppDomainConfigFile, false);
			}
		}

		/// <summary>
		/// A null lease means remoting lifetime management never reclaims this object, so the
		/// host's proxy stays usable for as long as the domain exists.
		/// </summary>
		public sealed override object InitializeLifetimeService()
		{
			return null;
		}

		public void RegisterDeviceExtension(Type type)
		{
			LoadType(type, true);
		}

		public DeviceBase[] GetLoadedDeviceExtensions()
		{
			// One type can sit under several serial numbers; this set makes each distinct type
			// yield a single instance.
			Dictionary<Type, Type> typeTable = new Dictionary<Type, Type>();
			List<DeviceBase> boardList = new List<DeviceBase>();

			foreach (Type type in loadedTypes.Values)
			{
				DeviceBase board;

				if (typeTable.ContainsKey(type) == false)
				{
					typeTable.Add(type, type);

					try
					{
						board = type.Assembly.CreateInstance(type.FullName) as DeviceBase;
						boardList.Add(board);
					}
					catch
					{
						string message = string.Format("Unable to create instance from {0}.", type.FullName);
					}
				}
			}

			return boardList.ToArray();
		}

		public void LoadAssembly(string path)
		{
			ScanAssembly(null);
		}

		public DeviceBase CreateInstance(string boardId)
		{
			DeviceBase device = null;
			Type type;

			if (loadedTypes.TryGetValue(boardId, out type) == true)
			{
				try
				{
					device = type.Assembly.CreateInstance(type.FullName) as DeviceBase;
					// Registers the new device with remoting, so it can be passed across the
					// AppDomain boundary by reference.
					ObjRef objRef = RemotingServices.Marshal(device);
				}
				catch
				{
					string message = string.Format("Unable to create instance from {0}.", type.FullName);
				}
			}

			return device;
		}

		private void ScanAssembly(Assembly assembly)
		{
			LoadType(typeof(SIBClientSP35.SP35_PMA5110_Device), false);
		}

		private void LoadType(Type type, bool throwOnError)
		{
			// Inherited attributes count, and only the first one found is used.
			object[] attributes = type.GetCustomAttributes(typeof (DeviceAttribute), true);

			if (attributes.Length > 0)
			{
				DeviceAttribute attribute = (DeviceAttribute) attributes[0];

				foreach (string serialNumber in attribute.SerialNumbers)
				{
					loadedTypes[serialNumber] = type;
				}
			}
			else
			{
				string message = string.Format("No DeviceAttribute found on Type {0}", type.FullName);

				// Registration throws, while scanning passes false and skips types without the
				// attribute.
				if (throwOnError == true)
				{
					throw new IxviTecException(message);
				}
			}
		}
	}
}
