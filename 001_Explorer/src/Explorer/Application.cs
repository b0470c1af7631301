using System;
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;

namespace Explorer
{
	/// <summary>
	/// The running program: started by ApplicationAgent, it takes the launching page's parameters,
	/// then updates and draws every part each frame. The scene, video and other parts add their
	/// members in the Application.*.cs files beside this one.
	/// </summary>
	public partial class Application
	{
		private static Application instance;

		public static Application Get()
		{
			if (instance == null)
			{
				instance = new Application();
			}
			return instance;
		}

		/// <summary>
		/// FIRSTPARAMETERS until the first parameter arrives, PARAMETERS while they arrive, RUNNING
		/// once the page has sent them all.
		/// </summary>
		public enum InitializationState { FIRSTPARAMETERS, PARAMETERS, RUNNING }

		public InitializationState init = InitializationState.FIRSTPARAMETERS;

		public ApplicationAgent agent;

		[ExposedMember]
		public bool debugPrint = false;

		[ExposedMember]
		public string serverUrl = string.Empty;

		[ExposedMember]
		public string launchURL = string.Empty;

		[ExposedMember]
		public string applicationState = string.Empty;

		[ExposedMember]
		public string currentBrowserAgent = string.Empty;

		[ExposedMember]
		public bool isGlobalForceDefaultCursor = false;

		public bool onlyOpenWhenReady = false;

		/// <summary>
		/// Variables the page gives every document's scripts, by name.
		/// </summary>
		public Dictionary<string, object> globalVariablesForDocuments = new Dictionary<string, object>();

		/// <summary>
		/// Placeholders (such as $EARTHAUTOPLAYLIST) and the URL each stands for in ProcessUrl.
		/// </summary>
		private Dictionary<string, string> locations = new Dictionary<string, string>();

		/// <summary>
		/// Documents asked for before the parameters are all in, opened by ParametersReceived.
		/// </summary>
		private List<KeyValuePair<string, string>> documentsToOpen = new List<KeyValuePair<string, string>>();

		public ApplicationSettings settings = new ApplicationSettings();

		[ExposedMember]
		public Clock clock = new Clock();

		public AssetBundleManager assetBundles
		{
			get { return AssetBundleManager.Get(); }
		}

		private Application()
		{
		}

		/// <summary>
		/// Joins the frame's parts to the agent's game object and gives scripts the managers.
		/// </summary>
		public void Start(ApplicationAgent applicationAgent)
		{
			agent = applicationAgent;
			init = InitializationState.FIRSTPARAMETERS;
			agent.gameObject.AddComponent<DownloadManagerAgent>();
			agent.gameObject.AddComponent<DownloadManagerDebug>();

			ExplorerEnvironment environment = ExplorerEnvironment.Get();
			environment.AddSingleton(this);
			environment.AddSingleton(Console.Get());
			environment.AddSingleton(DocumentManager.Get());
			environment.AddSingleton(DownloadManager.Get());
			environment.AddSingleton(InputManager.Get());
			environment.AddSingleton(InterfaceManager.Get());
			environment.AddSingleton(Unique.EyesOnTheEarth.Get());
			environment.AddSingleton(Unique.DsnSync.Get());
			VideoBase.replaceFilenameFunction = ProcessUrl;
			StartScene();
			StartParts();
		}

		partial void StartParts();
		partial void UpdateParts();

		public void Update()
		{
			clock.Update(Time.deltaTime);
			TimeManager.Get().Update(clock.time);
			InputManager.Get().Update();
			UpdateScene();
			if (init == InitializationState.RUNNING)
			{
				DocumentManager.Get().Update();
			}
			SetApplicationFrame(GetApplicationFrame() + 1);
			eyesOnTheEarth.dataVideoAnimation.Update();
			UpdateParts();
		}

		public void UpdateGui()
		{
			DocumentManager.Get().Render();
			InterfaceManager.Get().UpdateTooltipAndRollover();
			InterfaceManager.Get().UpdateCursor();
		}

		/// <summary>
		/// Closes every document, running their onDestroy scripts.
		/// </summary>
		public void Quit()
		{
			foreach (Document.Document document in DocumentManager.Get().queuedDocuments)
			{
				document.Dispose();
			}
			foreach (Document.Document document in DocumentManager.Get().activeDocuments)
			{
				document.Dispose();
			}
		}

		private void ParameterArrived()
		{
			if (init == InitializationState.FIRSTPARAMETERS)
			{
				init = InitializationState.PARAMETERS;
			}
		}

		/// <summary>
		/// The page has sent every parameter: the global variables go to the scripts' global
		/// scope and the documents asked for are queued.
		/// </summary>
		public void ParametersReceived()
		{
			foreach (KeyValuePair<string, object> variable in globalVariablesForDocuments)
			{
				ExplorerEnvironment.Get().identifierEnvironment.PutIdentifier(variable.Key, variable.Value);
			}
			if (init != InitializationState.RUNNING)
			{
				// Built once the page's locations are in: its Start reads $EARTHAUTOPLAYLIST.
				BaseImageCollection.Build();
			}
			init = InitializationState.RUNNING;
			foreach (KeyValuePair<string, string> document in documentsToOpen)
			{
				OpenDocument(document.Key, document.Value);
			}
			documentsToOpen.Clear();
		}

		public Document.Document OpenDocument(string id, string url)
		{
			Document.Document document = new Document.Document(id, url);
			document.openOnlyWhenReady = onlyOpenWhenReady;
			document.AddDocumentToImport(url);
			DocumentManager.Get().AddDocument(document);
			return document;
		}

		/// <summary>
		/// Opens the document at url under id; before the parameters are all in, it waits for
		/// them.
		/// </summary>
		[ExposedFunction]
		public void AddDocument(string id, string url)
		{
			ParameterArrived();
			if (init == InitializationState.RUNNING)
			{
				OpenDocument(id, url);
			}
			else
			{
				documentsToOpen.Add(new KeyValuePair<string, string>(id, url));
			}
		}

		public void SetApplicationState(string encodedState)
		{
			ParameterArrived();
			applicationState = encodedState;
		}

		public void SetServerUrl(string url)
		{
			ParameterArrived();
			serverUrl = url.TrimEnd('/');
		}

		public void SetAnimationUrl(string url)
		{
			AddDocument("animation", ProcessUrl(url));
		}

		public void SetInterface(string url)
		{
			AddDocument("interface", ProcessUrl(url));
		}

		public void SetCurrentBrowserAgent(string browserAgent)
		{
			ParameterArrived();
			currentBrowserAgent = browserAgent;
		}

		public void SetOnlyOpenWhenReady(bool value)
		{
			ParameterArrived();
			onlyOpenWhenReady = value;
		}

		public void AddNewLocation(string name, string url)
		{
			ParameterArrived();
			locations[name] = url;
		}

		/// <summary>
		/// Lets scripts call the page's function name with argument, through the host-facing agent.
		/// </summary>
		[ExposedFunction]
		public bool ExternalCall(string name, string argument)
		{
			return ApplicationAgent.socketApplication.ExternalCall(name, argument);
		}

		/// <summary>
		/// Puts the server URL in place of $SERVERURL and each location's URL in place of its name.
		/// </summary>
		[ExposedFunction]
		public string ProcessUrl(string url)
		{
			if (url == null)
			{
				return null;
			}
			foreach (KeyValuePair<string, string> location in locations)
			{
				url = url.Replace(location.Key, location.Value);
			}
			return url.Replace("$SERVERURL", serverUrl);
		}
	}

	/// <summary>
	/// The window settings the page asks for, applied to the screen.
	/// </summary>
	public class ApplicationSettings
	{
		public bool isFullScreen
		{
			get { return Screen.fullScreen; }
			set { Screen.fullScreen = value; }
		}

		public void SetFullScreen(int width, int height)
		{
			Screen.SetResolution(width, height, true);
		}

		public void SetWindowed(int width, int height)
		{
			Screen.SetResolution(width, height, false);
		}
	}

	/// <summary>
	/// The application's clock: J2000 seconds, running at timeRate simulated seconds per second.
	/// It starts at the present moment.
	/// </summary>
	public class Clock
	{
		[ExposedMember]
		public double time = (DateTime.UtcNow - Common.Time.TimeUtil.J2000ToDateTime(0)).TotalSeconds;

		[ExposedMember]
		public double timeRate = 1.0;

		public void Update(float deltaTime)
		{
			time += deltaTime * timeRate;
		}
	}
}
