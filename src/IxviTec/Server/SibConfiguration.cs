using System;
using System.Configuration;

namespace IxviTec.Server
{
	#region SibConfiguration class

	/// <summary>
	/// This class provides configuration settings to the <b>SIB Server</b> library.
	/// </summary>
	public class SibConfiguration
	{
		public const string AppSettingsMasterBoardTimeoutKey = "MasterBoardTimeout";
		public const string AppSettingsPluginDirectoryKey = "PluginDirectory";
		public const string AppSettingsIncludeDirectoryKey = "IncludeDirectory";
		public const string AppSettingsIncludeBaseAssemblyKey = "IncludeBaseAssembly";
		public const string AppSettingsAutoReloadPluginsKey = "AutoReloadPlugins";
		public const string AppSettingsPluginAppDomainConfigFileKey = "PluginAppDomainConfigFile";
		public const string AppSettingsAutoOpenMasterBoardsKey = "AutoOpenMasterBoards";

		#region public static properties

		/// <summary>
		/// Gets/sets the amount of time to wait for a master board device to respond to a command.
		/// </summary>
		/// <remarks>
		/// If this value is set to <see cref="System.Threading.Timeout.Infinite"/>, then commands
		/// issued to the device will not timeout if there is an error in the MasterBoard firmware.
		/// This value should only be negative if it is <see cref="System.Threading.Timeout.Infinite"/>.
		/// </remarks>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The value specified for a set operation is negative
		/// but is not equal to <see cref="System.Threading.Timeout.Infinite"/>.
		/// </exception>
		public static int MasterBoardTimeout
		{
			get 
			{
				return SibConfiguration.masterBoardTimeout;
			}
			set 
			{		
				// Only -1, which equals Timeout.Infinite, is accepted as a negative value; zero is
				// allowed.
				if ((value < 0) && (value != -1))
				{
					throw new System.ArgumentOutOfRangeException(
						"value",
						value,
						"Value is negative, and is not equal to Infinite." );
				}
				SibConfiguration.masterBoardTimeout = value;
			}
		}

		/// <summary>
		///  Gets/sets a path in which plugin assemblies are located.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property has a dual purpose: it identifies the directory containing
		/// plugins, so that the <code>SibServer</code> class can find and load them,
		/// and it acts as the base path for resolving <see cref="PluginDirectory"/>, if 
		/// it is a relative path.  That is, if an <code>SibServer</code> is loading a 
		/// plugin, and <see cref="PluginDirectory"/> is a relative path (starts with '.'),
		/// then <see cref="PluginDirectory"/> is appended to the path specified in this
		/// property.
		/// </para>
		/// <para>
		/// This property does not have to be specified, if <see cref="SibConfiguration.PluginDirectory"/>
		/// and <see cref="SibConfiguration.IncludeDirectory"/> are fully-qualified paths.  If <see cref="SibConfiguration.PluginDirectory"/>
		/// <b>is</b> a relative path, but this property is not set, the AppDomain.CurrentDomain.BaseDirectory
		/// is used by default.
		/// </para>
		/// </remarks>
		public static string PluginDirectory  
		{	
			get 
			{
				return SibConfiguration.pluginDirectory;
			}
			set 
			{
				SibConfiguration.pluginDirectory = value;
			}
		}

		/// <summary>
		/// Gets/sets a list of directories in which to include plugin assemblies.
		/// </summary>
		/// <remarks>
		/// If this property is provided, then the assemblies located in this directory
		/// are included when assemblies are located in the <see cref="PluginDirectory"/>
		/// directory.  This allows you to pre-load assemblies that are dependencies required by all of
		/// your plugin assemblies without actually making them usable as plugins.
		/// </remarks>
		public static string IncludeDirectory
		{
			get { return SibConfiguration.includeDirectory; }
			set { SibConfiguration.includeDirectory = value; }
		}

		/// <summary>
		/// Indicates whether or not the server should assume that the base class assembly
		/// implicitly plugs in to this server, and, should try including types in this
		/// assembly when looking for plugin assemblies.
		/// </summary>
		public static bool IncludeBaseAssembly
		{
			get { return SibConfiguration.includeBaseAssembly; }
			set { SibConfiguration.includeBaseAssembly = value; }
		}

		/// <summary>
		/// Determines whether or not plugins and include assemblies are automatically reloaded
		/// any time a file associated with that assembly is changed.
		/// </summary>
		/// <remarks>
		/// This property defaults to <code>false</code>.  If <code>true</code>, then the program
		/// currently loading the IxviTec should also be running RemotingConfiguration.Configure("ConfigurationFile", true)
		/// in order to force the <see cref="PluginAppDomain"/> to watch for any WellKnownServiceType configuration
		/// files that may be present.
		/// </remarks>
		public static bool AutoReloadPlugins
		{
			get { return SibConfiguration.autoReloadPlugins; }
			set { SibConfiguration.autoReloadPlugins = value; 
			}
		}

		/// <summary>
		/// Provides a way to configure the plugin appdomain.   This is particularily useful when the
		/// application domain contains assemblies than need to be versioned and, the SibServer uses
		/// only a subset of the assembly's functionality.
		/// </summary>
		public static string PluginAppDomainConfigFile
		{
			get { return SibConfiguration.pluginAppDomainConfigFile; }
			set { SibConfiguration.pluginAppDomainConfigFile = value; }
		}

		/// <summary>
		/// Gets/sets whether or not to automatically open master boards after they are detected.
		/// </summary>
		public static bool AutoOpenMasterBoards
		{
			get { return SibConfiguration.autoOpenMasterBoards; }
			set { SibConfiguration.autoOpenMasterBoards = value; }
		}

		#endregion

		#region static fields

		/// <summary>
		/// These are the defaults until ConfigureFromAppConfig runs, which takes the values from
		/// the application's appSettings.
		/// </summary>
		private static int masterBoardTimeout = 2000;
		private static string pluginDirectory = null;
		private static string includeDirectory = null;
		private static bool includeBaseAssembly = false;
		private static bool autoReloadPlugins = false;
		private static string pluginAppDomainConfigFile = null;
		private static bool autoOpenMasterBoards = false;

		#endregion

		/// <summary>
		/// Configures the static configuration variables from the application's appSettings, each
		/// under its AppSettings...Key; a missing key gives the value shown here.
		/// </summary>
		public static void ConfigureFromAppConfig()
		{
			// MasterBoardManager reads AutoOpenMasterBoards only once, in its constructor, so a
			// later change here does not reach the manager.
			System.Collections.Specialized.NameValueCollection settings = ConfigurationManager.AppSettings;
			SibConfiguration.MasterBoardTimeout = int.Parse(settings[AppSettingsMasterBoardTimeoutKey] ?? "5000");
			SibConfiguration.PluginDirectory = settings[AppSettingsPluginDirectoryKey] ?? "Plugin";
			SibConfiguration.IncludeDirectory = settings[AppSettingsIncludeDirectoryKey] ?? "Include";
			SibConfiguration.IncludeBaseAssembly = bool.Parse(settings[AppSettingsIncludeBaseAssemblyKey] ?? "false");
			SibConfiguration.AutoReloadPlugins = bool.Parse(settings[AppSettingsAutoReloadPluginsKey] ?? "false");
			SibConfiguration.PluginAppDomainConfigFile = settings[AppSettingsPluginAppDomainConfigFileKey];
			// Changes the manager only if this runs before MasterBoardManager is first used.
			SibConfiguration.AutoOpenMasterBoards = bool.Parse(settings[AppSettingsAutoOpenMasterBoardsKey] ?? "false");
		}

		/// <summary>
		/// The <see cref="SibConfiguration"/> contains only static members, so
		/// use of its default constructor is unnecessary.
		/// </summary>
		private SibConfiguration()
		{

		}
	}

	#endregion
}
