using System;
using System.Collections.Generic;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Objects;
using Explorer.Environment;

namespace Explorer
{
	/// <summary>
	/// The application's part in the scene: the objects by id, the cameras, the star catalogues
	/// and constellations, the scene definition, and each frame's animation, camera passes and
	/// picking of the object under the mouse (with the documents' object and background events).
	/// </summary>
	public partial class Application
	{
		/// <summary>
		/// Scales every orbit line's greatest alpha.
		/// </summary>
		public static float _maxAlphaMultiplier = 1.0f;

		/// <summary>
		/// Scales every line's thickness (a dome projection needs thicker lines).
		/// </summary>
		public static float _ThicknessMultiplierForDome = 1.0f;

		/// <summary>
		/// A mouse button released within this many pixels of where it was pressed is a click
		/// that did not drag.
		/// </summary>
		private const float DRAG_THRESHOLD_PIXELS = 3.0f;

		/// <summary>
		/// Two left clicks on one object within this many seconds are a double click.
		/// </summary>
		private const float DOUBLE_CLICK_SECONDS = 0.3f;

		/// <summary>
		/// The scene's objects by id.
		/// </summary>
		public Dictionary<string, SystemObject> systemObjectLibrary = new Dictionary<string, SystemObject>();

		[ExposedMember]
		public Camera.Camera mainCamera;

		/// <summary>
		/// Set when the constellation lines have arrived, so their visibility is applied.
		/// </summary>
		public bool triggerConstellationUpdate = false;

		public Precise.ExplorerApplication preciseApplication = new Precise.ExplorerApplication();

		public List<Stars> stars = new List<Stars>();
		public List<Constellations> constellations = new List<Constellations>();

		private bool constellationsShown = false;
		private WeakSystemObject[] pressedObjects = new WeakSystemObject[2];
		private WeakSystemObject lastLeftClickedObject;
		private float lastLeftClickTime = float.NegativeInfinity;

		/// <summary>
		/// The engine camera of the main view.
		/// </summary>
		public UnityEngine.Camera primaryCamera
		{
			get { return this.mainCamera != null ? this.mainCamera.unityCamera : null; }
		}

		[ExposedFunction]
		public SystemObject GetObjectById(string id)
		{
			SystemObject systemObject;
			if (id != null && this.systemObjectLibrary.TryGetValue(id, out systemObject) && !systemObject.isDisposed)
			{
				return systemObject;
			}
			return null;
		}

		[ExposedFunction]
		public void SetObjectById(string id, SystemObject systemObject)
		{
			if (systemObject == null)
			{
				this.systemObjectLibrary.Remove(id);
			}
			else
			{
				this.systemObjectLibrary[id] = systemObject;
			}
		}

		/// <summary>
		/// Takes a disposed object out of the library (under whatever ids it is held).
		/// </summary>
		public void RemoveObject(SystemObject systemObject)
		{
			List<string> ids = new List<string>();
			foreach (KeyValuePair<string, SystemObject> entry in this.systemObjectLibrary)
			{
				if (entry.Value == systemObject)
				{
					ids.Add(entry.Key);
				}
			}
			foreach (string id in ids)
			{
				this.systemObjectLibrary.Remove(id);
			}
		}

		/// <summary>
		/// Makes the main camera (which the user moves) and gives scripts the scene's managers.
		/// </summary>
		public void StartScene()
		{
			if (this.mainCamera == null)
			{
				this.mainCamera = new Camera.Camera("main");
				this.mainCamera.acceptsUserInput = true;
				this.mainCamera.unityCamera.gameObject.tag = "MainCamera";
			}
			ExplorerEnvironment environment = ExplorerEnvironment.Get();
			environment.AddSingleton(CameraManager.Get());
			environment.AddSingleton(SelectionManager.Get());
			environment.AddSingleton(ToolsManager.Get());
			// Scripts make transition parameters with CameraTransitionParameters.CreateCameraTransitionParameters().
			environment.identifierEnvironment.PutIdentifier("CameraTransitionParameters", typeof(Camera.CameraTransitionParameters));
		}

		/// <summary>
		/// Loads the scene definition at url (placeholders resolved) and builds it.
		/// </summary>
		public void SetSceneDefinition(string url)
		{
			ParameterArrived();
			string processedUrl = ProcessUrl(url);
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, processedUrl, null,
				delegate(Download download, WWW webObject)
				{
					try
					{
						foreach (XmlElement sceneElem in XmlParser.Parse(webObject.text, processedUrl, false).children)
						{
							this.BuildScene(sceneElem);
						}
					}
					catch (Exception exc)
					{
						Console.Get().Write("Scene definition " + processedUrl + " could not be built: " + exc.Message, true);
					}
				},
				delegate(Download download)
				{
					Console.Get().Write("Scene definition " + processedUrl + " could not be loaded.", true);
				}, 3);
		}

		/// <summary>
		/// Builds the scene from its root element's children: &lt;systemObject&gt; (nested objects
		/// are children; a parent attribute attaches to an object built before),
		/// &lt;stars id= url=&gt; and &lt;constellations id= url=&gt; catalogues, and
		/// &lt;camera target= zoomLevel= heading= pitch=&gt; to orbit the main camera around an
		/// object, with &lt;radialSigmoidConstraint&gt; / &lt;radialCubicConstraint&gt; children.
		/// </summary>
		public void BuildScene(XmlElement rootElem)
		{
			foreach (XmlElement child in rootElem.children)
			{
				switch (child.tag)
				{
					case "systemObject":
						SystemObject.Parse(child, true);
						break;
					case "stars":
						this.stars.Add(new Stars(XmlParser.ParseStringAttribute("id", child, "stars"), XmlParser.ParseUrlAttribute("url", child, string.Empty)));
						break;
					case "constellations":
						this.constellations.Add(new Constellations(XmlParser.ParseStringAttribute("id", child, "constellations"), XmlParser.ParseUrlAttribute("url", child, string.Empty)));
						break;
					case "camera":
						this.PlaceCamera(child);
						break;
					case "animatedFrame":
						this.LoadAnimatedFrame(child);
						break;
					default:
						Console.Get().Write("Unknown scene element <" + child.tag + ">.", false);
						break;
				}
			}
		}

		/// <summary>
		/// &lt;animatedFrame name= parent= positions= rotations=&gt;: a frame of the pose database
		/// (see PoseDBPosition) animated by the position and rotation blobs at the urls, and the
		/// precise world's object of the same name.
		/// </summary>
		private void LoadAnimatedFrame(XmlElement frameElem)
		{
			Precise.AnimatedFrame frame = new Precise.AnimatedFrame(XmlParser.ParseStringAttribute("name", frameElem, string.Empty), XmlParser.ParseStringAttribute("parent", frameElem, string.Empty), null, null);
			this.preciseApplication.world.AddUnityObject(frame.name);
			List<string> pending = new List<string>();
			foreach (string attribute in new string[] { "positions", "rotations" })
			{
				if (frameElem.HasAttr(attribute))
				{
					pending.Add(attribute);
				}
			}
			if (pending.Count == 0)
			{
				this.preciseApplication.AddAnimatedFrame(frame);
			}
			// The frame joins the pose database when all its blobs have arrived.
			foreach (string attribute in pending.ToArray())
			{
				string url = XmlParser.ParseUrlAttribute(attribute, frameElem, string.Empty);
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null,
					delegate(Download download, WWW webObject)
					{
						try
						{
							System.IO.MemoryStream stream = new System.IO.MemoryStream(webObject.bytes);
							if (attribute == "positions")
							{
								frame.positions = new Precise.Animation.PositionVelocityAnimationBlob(stream);
							}
							else
							{
								frame.rotations = new Precise.Animation.QuaternionAnimationBlob(stream);
							}
							pending.Remove(attribute);
							if (pending.Count == 0)
							{
								this.preciseApplication.AddAnimatedFrame(frame);
							}
						}
						catch (Exception exc)
						{
							Console.Get().Write("Animation blob " + url + " could not be read: " + exc.Message, true);
						}
					},
					delegate(Download download)
					{
						Console.Get().Write("Animation blob " + url + " could not be loaded.", true);
					}, 3);
			}
		}

		private void PlaceCamera(XmlElement cameraElem)
		{
			if (this.mainCamera == null)
			{
				this.StartScene();
			}
			string targetId = XmlParser.ParseStringAttribute("target", cameraElem, string.Empty);
			SystemObject target = this.GetObjectById(targetId);
			if (target == null)
			{
				Console.Get().Write("Camera target '" + targetId + "' not found.", true);
				return;
			}
			double zoomLevel = XmlParser.ParseDoubleAttribute("zoomLevel", cameraElem, 3.0);
			float heading = XmlParser.ParseFloatAttribute("heading", cameraElem, 0f);
			float pitch = XmlParser.ParseFloatAttribute("pitch", cameraElem, 0f);
			this.mainCamera.SetState(this.mainCamera.CreateOrbitCamera(target, zoomLevel, heading, pitch));
			// Constraint children take their constructor's parameters: center and surface objects
			// by id, inner and outer radii, angle (and the sigmoid's innerAngle and scaleV).
			foreach (XmlElement constraintElem in cameraElem.children)
			{
				SystemObject center = this.GetObjectById(XmlParser.ParseStringAttribute("center", constraintElem, string.Empty));
				SystemObject surface = this.GetObjectById(XmlParser.ParseStringAttribute("surface", constraintElem, string.Empty));
				double inner = XmlParser.ParseDoubleAttribute("inner", constraintElem, 0.0);
				double outer = XmlParser.ParseDoubleAttribute("outer", constraintElem, 0.0);
				double angle = XmlParser.ParseDoubleAttribute("angle", constraintElem, 0.0);
				if (constraintElem.tag == "radialSigmoidConstraint")
				{
					this.mainCamera.AddConstraint(new Camera.RadialSigmoidConstraint(center, surface, inner, outer, angle, XmlParser.ParseDoubleAttribute("innerAngle", constraintElem, -1.0), XmlParser.ParseDoubleAttribute("scaleV", constraintElem, 100.0)));
				}
				else if (constraintElem.tag == "radialCubicConstraint")
				{
					this.mainCamera.AddConstraint(new Camera.RadialCubicConstraint(center, surface, inner, outer, angle));
				}
			}
		}

		private static List<SystemObject> RootObjects()
		{
			List<SystemObject> roots = new List<SystemObject>();
			foreach (AbstractObject abstractObject in AbstractObject.all)
			{
				SystemObject systemObject = abstractObject as SystemObject;
				if (systemObject != null && !systemObject.isDisposed && systemObject.parent == null)
				{
					roots.Add(systemObject);
				}
			}
			return roots;
		}

		/// <summary>
		/// Calls the action on the object and then on its descendants, parents first.
		/// </summary>
		private static void ForEachInTree(SystemObject systemObject, Action<SystemObject> action)
		{
			if (systemObject.isDisposed)
			{
				return;
			}
			action(systemObject);
			foreach (SystemObject child in systemObject.children)
			{
				ForEachInTree(child, action);
			}
		}

		/// <summary>
		/// The scene's frame: the objects animate (Update, then LateUpdate, parents first), the
		/// tools update, each camera takes its pose and places the scene around itself (objects,
		/// then labels, stars and constellations), then the object under the mouse is picked and
		/// the documents hear of it.
		/// </summary>
		public void UpdateScene()
		{
			List<SystemObject> roots = RootObjects();
			foreach (SystemObject root in roots)
			{
				ForEachInTree(root, delegate(SystemObject systemObject) { systemObject.Update(); });
			}
			foreach (SystemObject root in roots)
			{
				ForEachInTree(root, delegate(SystemObject systemObject) { systemObject.LateUpdate(); });
			}

			ToolsManager.Get().Update();

			List<Camera.Camera> cameras = new List<Camera.Camera>(CameraManager.Get().cameraList);
			foreach (Camera.Camera explorerCamera in cameras)
			{
				this.UpdateCameraPass(explorerCamera);
			}

			foreach (AbstractObject abstractObject in AbstractObject.all)
			{
				SystemObject systemObject = abstractObject as SystemObject;
				if (systemObject != null)
				{
					systemObject.UpdateAnimationActivity(cameras);
				}
			}

			this.UpdateConstellationVisibility();
			this.UpdatePicking();
		}

		private void UpdateCameraPass(Camera.Camera explorerCamera)
		{
			explorerCamera.UpdateCamera(Time.deltaTime);

			List<SystemObject> roots = RootObjects();
			foreach (SystemObject root in roots)
			{
				ForEachInTree(root, delegate(SystemObject systemObject) { systemObject.PreCameraUpdate(explorerCamera); });
			}

			foreach (Stars catalogue in this.stars)
			{
				if (explorerCamera == this.mainCamera)
				{
					catalogue.isVisible = explorerCamera.settings.doShowStars;
				}
				catalogue.UpdatePositionsAndBrightnesses(explorerCamera);
				catalogue.UpdateSizes(explorerCamera);
			}
			foreach (Constellations lines in this.constellations)
			{
				lines.UpdatePositions(explorerCamera);
			}

			foreach (SystemObject root in roots)
			{
				ForEachInTree(root, delegate(SystemObject systemObject) { systemObject.PostCameraUpdate(explorerCamera); });
			}
			foreach (AbstractObject abstractObject in AbstractObject.all)
			{
				if (!(abstractObject is SystemObject) && !abstractObject.isDisposed)
				{
					abstractObject.PostCameraUpdate(explorerCamera);
				}
			}
		}

		/// <summary>
		/// Shows or hides the constellations by the main camera's setting, when the lines have
		/// arrived or the setting changed.
		/// </summary>
		private void UpdateConstellationVisibility()
		{
			if (this.mainCamera == null)
			{
				return;
			}
			bool show = this.mainCamera.settings.doShowConstellations;
			if (this.triggerConstellationUpdate || show != this.constellationsShown)
			{
				foreach (Constellations lines in this.constellations)
				{
					if (lines.isReady)
					{
						lines.isVisible = show;
					}
				}
				this.constellationsShown = show;
				this.triggerConstellationUpdate = false;
			}
		}

		/// <summary>
		/// Finds the object under the mouse in the main view, highlights it and tells the
		/// documents (enter, over, exit). A press on an object selects it (a tool waiting for a
		/// pick gets it) and is a click on it; a press elsewhere is a click on the background; a
		/// release close to where the button went down is a click that did not drag.
		/// </summary>
		private void UpdatePicking()
		{
			Camera.Camera explorerCamera = this.mainCamera;
			if (explorerCamera == null || Screen.width <= 0 || Screen.height <= 0)
			{
				return;
			}

			InputManager input = InputManager.Get();
			Vector3 viewportPoint = new Vector3(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height, 0f);
			Vector3 hitPoint;
			SystemObject under;
			explorerCamera.ViewportPick(viewportPoint, true, out hitPoint, out under);

			SystemObject previous = explorerCamera.objectUnderMouse;
			if (previous != under)
			{
				if (previous != null)
				{
					previous.isHighlighted[explorerCamera] = false;
					DocumentManager.Get().OnObjectMouseExit(previous);
				}
				if (under != null)
				{
					DocumentManager.Get().OnObjectMouseEnter(under);
				}
				explorerCamera.objectUnderMouse = under;
			}
			if (under != null)
			{
				under.isHighlighted[explorerCamera] = true;
				DocumentManager.Get().OnObjectMouseOver(under);
			}

			// A press that a control of the interface holds is not a click in the scene.
			if (GUIUtility.hotControl != 0)
			{
				return;
			}

			for (int button = 0; button < 2; button++)
			{
				if (input.mouseButtonDown[button])
				{
					this.pressedObjects[button] = under;
					if (under != null)
					{
						if (button == 0)
						{
							this.OnLeftPress(under, explorerCamera);
						}
						else
						{
							DocumentManager.Get().OnObjectRightClicked(under, explorerCamera);
						}
					}
					else if (button == 0)
					{
						DocumentManager.Get().OnBackgroundLeftClicked();
					}
					else
					{
						DocumentManager.Get().OnBackgroundRightClicked();
					}
				}

				if (input.mouseButtonUp[button])
				{
					bool dragged = (input.mousePosition3 - input.positionAtLastMouseButtonDown[button]).magnitude > DRAG_THRESHOLD_PIXELS;
					SystemObject pressed = this.pressedObjects[button];
					this.pressedObjects[button] = null;
					if (dragged)
					{
						continue;
					}
					if (pressed != null)
					{
						if (button == 0)
						{
							DocumentManager.Get().OnObjectLeftClickedNotDragged(pressed, explorerCamera);
						}
						else
						{
							DocumentManager.Get().OnObjectRightClickedNotDragged(pressed, explorerCamera);
						}
					}
					else if (button == 0)
					{
						DocumentManager.Get().OnBackgroundLeftClickedNotDragged();
					}
					else
					{
						DocumentManager.Get().OnBackgroundRightClickedNotDragged();
					}
				}
			}
		}

		private void OnLeftPress(SystemObject clicked, Camera.Camera explorerCamera)
		{
			bool isSecondClick = SelectionManager.Get().selected == clicked;
			bool isDoubleClick = (SystemObject)this.lastLeftClickedObject == clicked && Time.realtimeSinceStartup - this.lastLeftClickTime <= DOUBLE_CLICK_SECONDS;

			SelectionManager.Get().Select(clicked);
			ToolsManager.Get().ActOnObjectSelection();

			DocumentManager.Get().OnObjectLeftClicked(clicked, explorerCamera);
			if (isSecondClick)
			{
				DocumentManager.Get().OnObjectClickedSecondTime(clicked, explorerCamera);
			}
			if (isDoubleClick)
			{
				DocumentManager.Get().OnObjectDoubleClicked(clicked, explorerCamera);
			}

			this.lastLeftClickedObject = clicked;
			this.lastLeftClickTime = Time.realtimeSinceStartup;
		}
	}
}
