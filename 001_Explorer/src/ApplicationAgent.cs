/*
 * Unity component that connects the host to the Explorer application singletons. Start stores this
 * instance in socketApplication and starts the application. Update then runs the network manager
 * and the application every frame, OnGUI runs the application's GUI pass, and quitting shuts both
 * down before the process ends outside the editor. The other public methods take plain strings,
 * log or parse them, and pass the result to Application, DownloadManager, InputManager or
 * SettingsManager. InitializationDone tells the application that its parameters have arrived.
 */
using UnityEngine;
using System;
using System.Diagnostics;

[AddComponentMenu("Explorer/Application Agent")]
public class ApplicationAgent : MonoBehaviour {
    public RenderTexture StarLabelReadingTexture;
	
	private ApplicationAgent() {
		System.Console.WriteLine("ApplicationAgent Constructed");
	}
	
	/// <summary>
	/// Set in Start, so it stays null until this component has started; if several instances start,
	/// the last one wins.
	/// </summary>
	public static ApplicationAgent socketApplication = null;
	
	void Start() {
		// These must start off here.
		P.enabled = false;
		P.A.enabled = false;
		P.B.enabled = false;
		P.C.enabled = false;
		P.D.enabled = false;
		P.E.enabled = false;
		P.F.enabled = false;
		P.G.enabled = false;
		
		EcmaScript.PrototypeManager.count = false;
		P.InitReceiver();
		
		P.Frame();

		
		// Assigned before the application starts, so code run from Application.Start can already
		// reach this instance through the static field.
		socketApplication = this;

		P.Start("Start");
		
		// Start new app
		Explorer.Application.Get().Start(this);
		
		P.End();
	}
	
	void Update()
	{
		// Exceptions are written to the in-app console instead of leaving Update. Within a frame
		// the network update always runs before the application update.
		try {
        	P.Frame();
			P.Start("Update");
 		P.Start("Network");
		Explorer.NetworkManager.Get().Update();
		P.End();
        	Explorer.Application.Get().Update();
			P.End();
		} catch (Exception e) {
			Explorer.Console.Get().Write("Unhandled exception in Update(): " + e, false);	
		}
	}
	
	void OnGUI()
	{
		try {
			P.Start("OnGUI");
			Explorer.Application.Get().UpdateGui();
			P.End();
		} catch (Exception e) {
			Explorer.Console.Get().Write("Unhandled exception in OnGUI(): " + e, false);	
		}
	}
	
    /// <summary>
    /// Shuts down the application before the network manager. Outside the editor the process is
    /// then killed outright; in the editor that step is skipped, since killing the current process
    /// there would end the editor itself.
    /// </summary>
    void OnApplicationQuit() {
		Explorer.Application.Get().Quit();
		Explorer.NetworkManager.Get().OnQuit();
		EcmaScript.PrototypeManager.DumpCounts();
    	P.Dump();
		if (!Application.isEditor) {
	        Process.GetCurrentProcess().Kill();
		}
	}
	
    /// <summary>
    /// With useOmnity set, nothing is forwarded and the result is always true; names starting with
    /// benchmark or sendanalytics, in any case, only skip the log line. Otherwise the network
    /// manager's result is returned.
    /// </summary>
    public bool ExternalCall(
        string name,
        string argument = null) {
		if (Explorer.SettingsManager.useOmnity) {
			if ((name.ToLower().StartsWith("benchmark")) ||
				(name.ToLower().StartsWith("sendanalytics"))) {
			} else {
				L.Log("In omnity, lets skip all external calls.  We should switch this to a kisok mode. " + name + " : " + argument);
			}
			return true;
		} else {
			return Explorer.NetworkManager.Get().ExternalCall(name, argument);
		}
    }
    

    public void SetApplicationState(string encodedState) {
		Explorer.Console.Get().Write("applicationState = " + encodedState, false);
		Explorer.Application.Get().SetApplicationState(encodedState);
    }

    public void SetServerUrl(string serverUrl) {
		Explorer.Console.Get().Write("serverUrl = " + serverUrl, false);
		Explorer.Application.Get().SetServerUrl(serverUrl);
    }

    public void SetAnimationUrl(string animationUrl) {
		Explorer.Console.Get().Write("animationUrl = " + animationUrl, false);
		Explorer.Application.Get().SetAnimationUrl(animationUrl);
    }

    public void SetSceneDefinition(string sceneDefinitionUrl) {
		Explorer.Console.Get().Write("sceneDefinition = " + sceneDefinitionUrl, false);
		Explorer.Application.Get().SetSceneDefinition(sceneDefinitionUrl);
    }

    public void SetInterface(string interfaceUrl) {
		Explorer.Console.Get().Write("interface = " + interfaceUrl, false);
		Explorer.Application.Get().SetInterface(interfaceUrl);
    }

    public void SetDocument(string documentUrl) {
		Explorer.Console.Get().Write("document = " + documentUrl, false);
		Explorer.Application.Get().AddDocument("document", documentUrl);
    }

    public void SetCache(string cache) {
		Explorer.Console.Get().Write("cache = " + cache, false);
		DownloadManager.Get().cache = cache;
    }

    public void SetBlob(string parameters) {
        // Expects two '~'-separated URLs, such as "a~b", and passes both through ProcessUrl. Text
        // without a '~' gives one part, so indexing the second part throws.
        string[] split = parameters.Split(new char[] {'~'});
		split[0] = Explorer.Application.Get().ProcessUrl(split[0]);
		split[1] = Explorer.Application.Get().ProcessUrl(split[1]);
		DownloadManager.Get().AddBlobHandler(split[0], split[1]);
    }

    public void SetLocation(string parameters) {
        // The first part is the location name and is used as given; only the second part, the URL,
        // goes through ProcessUrl.
        string[] split = parameters.Split(new char[] {'~'});
		split[0] = split[0];
		split[1] = Explorer.Application.Get().ProcessUrl(split[1]);
		Explorer.Application.Get().AddNewLocation(split[0], split[1]);
    }
	
	/// <summary>
	/// The argument is not read, so any call turns the option on.
	/// </summary>
	public void SetOpenOnlyWhenReady(string openOnlyWhenReady) {
		Explorer.Console.Get().Write("openOnlyWhenReady = true", false);
		Explorer.Application.Get().SetOnlyOpenWhenReady(true);
	}

	public void SetStartWithTour(string startWithTour) {
		Explorer.Console.Get().Write("startWithTour = true", false);
		// This is now added as a global variable so you can access it in documents.
		Explorer.Application.Get().globalVariablesForDocuments.Add("startWithTour", true);
	}
	
	
	// Add a custom global variable for the documents.
	public void AddDocumentGlobalVariable(string queryString) {
		// Only text with a non-empty name before the first '=' is used. "=x" gives index 0 and
		// text without '=' gives -1, so both are dropped. Everything after the first '=' is the
		// value, so "a=b=c" gives name "a" and value "b=c".
		int index = queryString.IndexOf('=');
		if (index > 0) {
			string name = queryString.Substring(0, index);
			// Decodes only these eight escapes, in this order, so "title=Hello%20World" yields
			// "Hello World". Because %25 is decoded after %20, "%2520" becomes the literal text
			// "%20".
			string value = queryString.Substring(index + 1).Replace("%20", " ").Replace("%23", "#").Replace("%24", "$").Replace("%25", "%").Replace("%26", "&").Replace("%40", "@").Replace("%3D", "=").Replace("%3F", "?");		
			Explorer.Application.Get().globalVariablesForDocuments.Add(name, value);
		}
	}
	
	public void SetMaxDownloads( string maxDownloadsString) {
		int val;
		// Parsed with the invariant culture; text that is not an integer leaves the current limit
		// unchanged.
		if (int.TryParse(maxDownloadsString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out val)) {
			DownloadManager.Get().maxDownloads = val;
		}
	}

	public void SetCustomMouseMovement() {
		Explorer.InputManager.Get().useCustomMouseMovement = true;
	}

	public void SetLookSpeed( string modString) {
		float val = 1;
		// TryParse overwrites the initial 1, so that value never reaches the setting. Only a
		// successful parse changes it, with '.' as the decimal point whatever the system culture.
		// The two methods below follow the same rule.
		if (float.TryParse(modString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
			Explorer.InputManager.Get().lookSpeedSetting = val;
			}
	}
	
	public void SetScrollSpeed( string modString) {
		float val = 1;
		if (float.TryParse(modString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
			Explorer.InputManager.Get().scrollSpeedSetting = val;
			}
	}

	public void SetMinimumStarBrightness( string modString) {
		float val = 1;
		if (float.TryParse(modString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val)) {
			Explorer.SettingsManager.Get().minStarBrightnessMultiplier = val;
			}
	}

	
	/// <summary>
	/// Blank text only sets the flag. "width,height" with both parts parsing to positive numbers,
	/// for example "1920,1080", calls SetFullScreen(1920, 1080). Any other count of parts, or a
	/// part that fails to parse and is left at 0, changes nothing. SetWindowed below follows the
	/// same rules.
	/// </summary>
	public void SetFullScreen(string widthHeightString)
	{
		if (widthHeightString.Trim() == String.Empty) {
			Explorer.Application.Get().settings.isFullScreen = true;
		} else {
			string[] split = widthHeightString.Split(new char[] {','});
			if (split.Length == 2) {
				int width = 0;
				int height = 0;
				int.TryParse(split[0], out width);
				int.TryParse(split[1], out height);
				if ((width > 0) && (height > 0)) {
					Explorer.Application.Get().settings.SetFullScreen(width, height);
				}
			}
		}
		
	}
	
	public void SetWindowed(string widthHeightString)
	{
		if (widthHeightString.Trim() == String.Empty) {
			Explorer.Application.Get().settings.isFullScreen = false;
		} else {
			string[] split = widthHeightString.Split(new char[] {','});
			if (split.Length == 2) {
				int width = 0;
				int height = 0;
				int.TryParse(split[0], out width);
				int.TryParse(split[1], out height);
				if ((width > 0) && (height > 0)) {
					Explorer.Application.Get().settings.SetWindowed(width, height);
				}
			}
		}
	}
    
    public void SetLaunchURL(string uri) {
		Explorer.Application.Get().launchURL = uri;
    }

    public void SetCurrentBrowserAgent(string agent) {
		Explorer.Application.Get().SetCurrentBrowserAgent(agent);
    }
    
	
	
    /// <summary>
    /// The argument is not read; this only logs and calls ParametersReceived on the application.
    /// </summary>
    public void InitializationDone(string arg) {
		Explorer.Console.Get().Write("Initialization call made.", false);
		Explorer.Application.Get().ParametersReceived();
    }
    
    
}
