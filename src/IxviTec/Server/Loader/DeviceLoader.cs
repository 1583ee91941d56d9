/*
 * Keeps one process-wide loader that finds device plugin types and can host them in a separate
 * AppDomain, which is rebuilt when DLLs in the plugin directory change. The private constructor
 * reads configuration, may start a file watcher and a background reload thread, and then runs the
 * first ReloadPlugins. ReloadPlugins replaces remoteLoader under lockObj, and the public calls go
 * through remoteLoader to register, list or create devices. A file change only moves a timestamp,
 * and the reload thread acts on it later, so a burst of changes leads to a single reload.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using IxviTec.Client;
using IxviTec.Server.Mpsse;

namespace IxviTec.Server.Loader
{
	public class DeviceLoader : IDisposable
	{
		/// <summary>
		/// Built during type initialization, so configuration is read and the first plugin load
		/// runs the first time the class is touched.
		/// </summary>
		private static readonly DeviceLoader instance = new DeviceLoader();

		public event EventHandler PluginsUnloading;

		public event EventHandler PluginsLoaded;

		private string pluginDirectory;
		private string includeDirectory;
		private string pluginAppDomainConfigFile;

		private bool autoReloadPlugins;
		private bool includeBaseAssembly;

		private FileSystemWatcher fileSystemWatcher;
		private Thread pluginReloadThread;
		/// <summary>
		/// DateTime.MaxValue means no reload is pending. DirectoryChanged sets it to a near time,
		/// and the reload thread resets it before reloading.
		/// </summary>
		private DateTime nextUpdateTimestamp;

		/// <summary>
		/// Guards remoteLoader and appDomain while they are replaced or used; both ReloadPlugins
		/// and the public calls take it.
		/// </summary>
		private readonly object lockObj = new object();

		private AppDomain appDomain;
		private RemoteLoader remoteLoader;

		private bool disposed;

		private DeviceLoader()
		{
			pluginDirectory = SibConfiguration.PluginDirectory;
			includeDirectory = SibConfiguration.IncludeDirectory;
			pluginAppDomainConfigFile = SibConfiguration.PluginAppDomainConfigFile;
			autoReloadPlugins = SibConfiguration.AutoReloadPlugins;
			includeBaseAssembly = SibConfiguration.IncludeBaseAssembly;

			// The watcher and reload thread are only set up when an include directory is
			// configured and auto reload is on. Setup errors are swallowed, which leaves the
			// loader without automatic reload.
			if (includeDirectory != null)
			{
				try
				{
					AppDomain.CurrentDomain.AppendPrivatePath(includeDirectory);
				}
				catch
				{
				}

				if (autoReloadPlugins == true)
				{
					try
					{
						fileSystemWatcher = new FileSystemWatcher(pluginDirectory, "*.dll");
						fileSystemWatcher.Changed += DirectoryChanged;
						fileSystemWatcher.Deleted += DirectoryChanged;
						fileSystemWatcher.Created += DirectoryChanged;
						fileSystemWatcher.EnableRaisingEvents = true;
						nextUpdateTimestamp = DateTime.MaxValue;

						// A background thread does not keep the process alive, and Dispose
						// interrupts it to cut its sleep short.
						pluginReloadThread = new Thread(ReloadThreadLoop);
						pluginReloadThread.IsBackground = true;
						pluginReloadThread.Start();
					}
					catch
					{
					}
				}
			}

			// Runs whether or not the watcher setup succeeded, so construction always attempts one
			// initial load.
			ReloadPlugins();
		}

		public static DeviceLoader Instance
		{
			get { return instance; }
		}

		//
		//  Public api.
		//

		public void RegisterDeviceExtension(Type type)
		{
			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// IsSubclassOf returns false for DeviceBase itself, so only strict subclasses pass.
			if (type.IsSubclassOf(typeof (DeviceBase)) == false)
			{
				throw new ArgumentException("The type must be derived from IxviTec.Server.DeviceBase.", "type");
			}

			if (disposed == true)
			{
				throw new ObjectDisposedException("DeviceLoader");
			}

			// Stays null if the first ReloadPlugins failed before it assigned a loader.
			if (remoteLoader == null)
			{
				throw new IxviTecException("Unable to register device extension.");
			}

			lock (lockObj)
			{
				remoteLoader.RegisterDeviceExtension(type);
			}
		}

		public DeviceBase[] GetLoadedDeviceExtensions()
		{
			if (disposed == true)
			{
				throw new ObjectDisposedException("DeviceLoader");
			}

			if (remoteLoader == null)
			{
				throw new IxviTecException("Unable to retrieve loaded device extension.");
			}

			lock (lockObj)
			{
				return remoteLoader.GetLoadedDeviceExtensions();
			}
		}

		internal DeviceBase CreateInstance(string boardTypeMajor)
		{
			if (disposed == true)
			{
				throw new ObjectDisposedException("DeviceLoader");
			}

			lock (lockObj)
			{
				// Returns null rather than throwing when no loader exists.
				// RemoteLoader.CreateInstance also returns null for an unknown key or a failed
				// creation.
				return remoteLoader != null ? remoteLoader.CreateInstance(boardTypeMajor) : null;
			}
		}


		public bool Disposed
		{
			get { return disposed; }
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs on watcher threads. Each event pushes the deadline two seconds past the latest
		/// change, so one file copy that raises several events leads to one reload.
		/// </summary>
		private void DirectoryChanged(object sender, FileSystemEventArgs args)
		{
			nextUpdateTimestamp = DateTime.Now + TimeSpan.FromSeconds(2);
		}

		/// <summary>
		/// Polls every five seconds and reloads once the deadline has passed. Example: changes at
		/// t=0 and t=1.5 set the deadline to t=3.5, and the first poll after that reloads, so a
		/// change waits from two to about seven seconds.
		/// </summary>
		private void ReloadThreadLoop()
		{
			while (disposed == false)
			{
				if (DateTime.Now > nextUpdateTimestamp)
				{
					// Reset before the reload, so a change that arrives during the reload
					// schedules another one instead of being lost.
					nextUpdateTimestamp = DateTime.MaxValue;
					ReloadPlugins();
				}

				try
				{
					// An Interrupt from Dispose ends the sleep early; the loop then sees disposed
					// and exits.
					Thread.Sleep(5000);
				}
				catch (ThreadInterruptedException)
				{
				}
			}
		}

		public void ReloadPlugins()
		{
			try
			{
				lock (lockObj)
				{
					// Without a plugin directory, or with auto reload off, the loader is created
					// in the current AppDomain, and no separate domain is built or unloaded.
					if ((pluginDirectory == null) || (autoReloadPlugins == false))
					{
						remoteLoader = new RemoteLoader(null);
					}
					else
					{
						// PluginsUnloading is raised before AppDomain.Unload, while lockObj is
						// still held, so handlers run before the old domain goes away.
						if (appDomain != null)
						{
							OnPluginsUnloading(EventArgs.Empty);
							AppDomain.Unload(appDomain);
						}

						appDomain = CreateAppDomain(pluginDirectory);
						// Stores the host domain under the key "Creator", so code in the plugin
						// domain can read it with GetData.
						appDomain.SetData("Creator", AppDomain.CurrentDomain);
						// Creates RemoteLoader inside the new domain and returns a proxy, so every
						// later call on remoteLoader crosses the domain boundary. The single null
						// argument fills the constructor's config-file parameter.
						remoteLoader = (RemoteLoader) appDomain.CreateInstanceAndUnwrap(
							typeof (RemoteLoader).Assembly.FullName, typeof (RemoteLoader).FullName, false,
							BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
							new object[] { null }, null, null);
					}

					LoadAssemblies();
				}

				// Raised outside the lock, and only when everything above succeeded. Any exception
				// thrown during the reload is swallowed, and then no event is raised.
				OnPluginsLoaded(EventArgs.Empty);
			}
			catch
			{
			}
		}

		private void LoadAssemblies()
		{
			// The assembly that holds DeviceLoader is passed to the loader only when configured;
			// the LoadAssembly(null) call below runs in every case.
			if (includeBaseAssembly == true)
			{
				remoteLoader.LoadAssembly(Assembly.GetAssembly(typeof (DeviceLoader)).Location);
			}

			remoteLoader.LoadAssembly(null);
		}

		private AppDomain CreateAppDomain(string pluginPath)
		{
			AppDomainSetup appSetup;
			string pluginFile = Path.GetFullPath(pluginPath);

			appSetup = new AppDomainSetup();
			appSetup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
			appSetup.ApplicationName = "IxviTec";
			// Example: the plugin path "C:\app\plugins" gives the directory name "C:\app", and the
			// text after its last separator, "app", becomes PrivateBinPath unless includeDirectory
			// replaces it below.
			appSetup.PrivateBinPath =
				Path.GetDirectoryName(pluginFile).Substring(Path.GetDirectoryName(pluginFile).LastIndexOf(Path.DirectorySeparatorChar) + 1);

			// With shadow copying, the domain loads copies of the plugin files, so the originals
			// can be overwritten while the domain runs, and the watcher then triggers a reload.
			appSetup.ShadowCopyFiles = "true";
			appSetup.ShadowCopyDirectories = pluginFile;

			if (includeDirectory != null)
			{
				appSetup.PrivateBinPath = includeDirectory;
			}

			return AppDomain.CreateDomain("IxviTec Device Plugins", null, appSetup);
		}

		private void OnPluginsUnloading(EventArgs args)
		{
			// Copied to a local first, so a handler removed on another thread between the check
			// and the call cannot cause a null invocation.
			EventHandler handler = PluginsUnloading;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private void OnPluginsLoaded(EventArgs args)
		{
			EventHandler handler = PluginsLoaded;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private void Dispose(bool disposing)
		{
			if (disposed == false)
			{
				// Set first, so the reload thread loop ends and later public calls throw
				// ObjectDisposedException.
				disposed = true;

				if (fileSystemWatcher != null)
				{
					fileSystemWatcher.Dispose();
					fileSystemWatcher = null;
				}

				if (pluginReloadThread != null)
				{
					pluginReloadThread.Interrupt();
					pluginReloadThread = null;
				}

				// Only the references are cleared; this method does not call AppDomain.Unload.
				remoteLoader = null;
				appDomain = null;
			}
		}

		//
		//  Finalize
		//

		~DeviceLoader()
		{
			Dispose(false);
		}
	}
}
