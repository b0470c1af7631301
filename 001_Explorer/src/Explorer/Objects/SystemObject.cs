using System;
using System.Collections.Generic;
using UnityEngine;
using Common;
using Common.Xml;
using Explorer.Camera;
using Explorer.Animation;
using EcmaScript;

namespace Explorer.Objects
{
	/// <summary>
	/// A body or point of the scene graph: a position and velocity relative to its parent (in
	/// kilometres and kilometres per second), a radius and mass, the components that draw it and
	/// the animation sources that move it. Registered in the application's library by id.
	/// Its game object is placed camera-relative by each camera pass (see WorldTransform) and
	/// scaled by its radius, so its components draw a unit-sized mesh.
	/// </summary>
	public class SystemObject : AbstractObject, IIdentifiable, IHasWeakReference
	{
		private string _id;
		private GameObject _gameObject;
		private WeakSystemObject _weakReference;
		private WeakSystemObject _parent;
		private List<SystemObject> _children = new List<SystemObject>();
		private List<Component> _components = new List<Component>();
		private List<AnimationSource> _animationSources = new List<AnimationSource>();

		[ExposedMember]
		public string displayName;

		[ExposedMember]
		public Vector3d localPosition = Vector3d.zero;
		[ExposedMember]
		public Vector3d localVelocity = Vector3d.zero;

		[ExposedMember]
		public float objectRadius = 1.0f;
		[ExposedMember]
		public double objectMass = 0.0;

		/// <summary>
		/// False while every camera suppresses the object; its animation sources then rest,
		/// except those that update even while suppressed.
		/// </summary>
		[ExposedMember]
		public bool animationIsActive = true;

		/// <summary>
		/// Cannot be picked or selected, and its orbit line is dimmed.
		/// </summary>
		[ExposedMember]
		public bool isUnapproachable = false;

		/// <summary>
		/// Below this many pixels the spread of the children on screen, they are suppressed.
		/// </summary>
		[ExposedMember]
		public float childSuppressionPixelSize = 10.0f;

		public DependentState<bool> isSuppressed;
		public DependentState<bool> isHighlighted;
		public DependentState<bool> isSuppressingChildren;
		public DependentState<double> realDistance;

		/// <summary>
		/// The display scale (WorldTransform) of the last camera pass: world kilometres to display
		/// units at this object's distance.
		/// </summary>
		public float displayScaleFactor = 1.0f;

		public SystemObject(string id)
		{
			this._id = id;
			this.displayName = id;
			this._weakReference = new WeakSystemObject(this);
			this._gameObject = new GameObject(id);

			this.isSuppressed = new DependentState<bool>(false);
			this.isHighlighted = new DependentState<bool>(false);
			this.isSuppressingChildren = new DependentState<bool>(false);
			this.realDistance = new DependentState<double>(0.0);
		}

		[ExposedMember]
		public string id
		{
			get { return this._id; }
		}

		public GameObject gameObject
		{
			get { return this._gameObject; }
		}

		public Transform transform
		{
			get { return this._gameObject == null ? null : this._gameObject.transform; }
		}

		public object GetWeakReference()
		{
			return this._weakReference;
		}

		/// <summary>
		/// Moves the object under another parent (or to the root with null); its local position is
		/// kept, so it is now relative to the new parent.
		/// </summary>
		[ExposedMember]
		public SystemObject parent
		{
			get { return this._parent; }
			set
			{
				SystemObject oldParent = this._parent;
				if (oldParent == value)
				{
					return;
				}
				if (oldParent != null)
				{
					oldParent._children.Remove(this);
				}
				this._parent = value;
				if (value != null)
				{
					value._children.Add(this);
				}
			}
		}

		[ExposedMember]
		public SystemObject[] children
		{
			get { return this._children.ToArray(); }
		}

		[ExposedMember]
		public Component[] components
		{
			get { return this._components.ToArray(); }
		}

		[ExposedMember]
		public AnimationSource[] animationSources
		{
			get { return this._animationSources.ToArray(); }
		}

		[ExposedMember]
		public Vector3d worldPosition
		{
			get { return (this.parent == null) ? this.localPosition : this.parent.worldPosition + this.localPosition; }
			set { this.localPosition = (this.parent == null) ? value : value - this.parent.worldPosition; }
		}

		[ExposedMember]
		public Vector3d worldVelocity
		{
			get { return (this.parent == null) ? this.localVelocity : this.parent.worldVelocity + this.localVelocity; }
			set { this.localVelocity = (this.parent == null) ? value : value - this.parent.worldVelocity; }
		}

		/// <summary>
		/// Detaches every child (each becomes a root object) and returns them.
		/// </summary>
		[ExposedFunction]
		public SystemObject[] ClearChildren()
		{
			SystemObject[] children = this._children.ToArray();
			foreach (SystemObject child in children)
			{
				child.parent = null;
			}
			return children;
		}

		/// <summary>
		/// Makes each of the given objects a child of this one.
		/// </summary>
		[ExposedFunction]
		public void SetChildren(SystemObject[] children)
		{
			if (children == null)
			{
				return;
			}
			foreach (SystemObject child in children)
			{
				if (child != null && !child.isDisposed)
				{
					child.parent = this;
				}
			}
		}

		public void AddComponent(Component component)
		{
			if (component != null && !this._components.Contains(component))
			{
				this._components.Add(component);
			}
		}

		public void AddAnimationSource(AnimationSource animationSource)
		{
			if (animationSource != null && !this._animationSources.Contains(animationSource))
			{
				this._animationSources.Add(animationSource);
			}
		}

		[ExposedFunction]
		public Component GetComponentById(string id)
		{
			foreach (Component component in this._components)
			{
				if (component.id == id)
				{
					return component;
				}
			}
			return null;
		}

		/// <summary>
		/// The body with a reference ellipsoid: the first surface, else the first atmosphere, else
		/// null.
		/// </summary>
		[ExposedFunction]
		public BaseSpheroidBody GetSpheroidBody()
		{
			BaseSpheroidBody found = null;
			foreach (Component component in this._components)
			{
				if (component is BaseSpheroidBody && !(component is Atmosphere))
				{
					return (BaseSpheroidBody)component;
				}
				if (found == null && component is BaseSpheroidBody)
				{
					found = (BaseSpheroidBody)component;
				}
			}
			return found;
		}

		/// <summary>
		/// Activates (and shows) or deactivates (and hides) every component of the given type.
		/// </summary>
		public void SetActiveStateOfComponentsOfType(bool isActive, Type type)
		{
			foreach (Component component in this._components.ToArray())
			{
				if (type.IsInstanceOfType(component))
				{
					component.isComponentActive = isActive;
					if (isActive)
					{
						component.Show();
					}
					else
					{
						component.Hide();
					}
				}
			}
		}

		/// <summary>
		/// Builds an object from its element: attributes id, displayName, radius, mass, position,
		/// velocity, rotation (Euler degrees), unapproachable; child elements are child objects
		/// (systemObject), components and animation sources by tag (see DeserializationFactory).
		/// With resolveParentAttribute, a parent attribute naming a known object attaches it
		/// there. The object is registered under its id.
		/// </summary>
		public static SystemObject Parse(XmlElement rootElem, bool resolveParentAttribute)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			SystemObject systemObject = new SystemObject(id);
			systemObject.Parse(rootElem);

			if (resolveParentAttribute)
			{
				string parentId = XmlParser.ParseStringAttribute("parent", rootElem, string.Empty);
				if (parentId != string.Empty)
				{
					SystemObject parentObject = Application.Get().GetObjectById(parentId);
					if (parentObject != null)
					{
						systemObject.parent = parentObject;
					}
					else
					{
						Console.Get().Write("Parent '" + parentId + "' of object '" + id + "' not found.", true);
					}
				}
			}

			if (id != string.Empty)
			{
				Application.Get().SetObjectById(id, systemObject);
			}
			return systemObject;
		}

		public override void Parse(XmlElement rootElem)
		{
			if (rootElem == null)
			{
				return;
			}

			this.displayName = XmlParser.ParseStringAttribute("displayName", rootElem, this.displayName);
			this.objectRadius = XmlParser.ParseFloatAttribute("radius", rootElem, this.objectRadius);
			this.objectMass = XmlParser.ParseDoubleAttribute("mass", rootElem, this.objectMass);
			this.localPosition = ParseVector3dAttribute("position", rootElem, this.localPosition);
			this.localVelocity = ParseVector3dAttribute("velocity", rootElem, this.localVelocity);
			this.isUnapproachable = XmlParser.ParseBoolAttribute("unapproachable", rootElem, this.isUnapproachable);
			this.transform.rotation = Quaternion.Euler(XmlParser.ParseVector3Attribute("rotation", rootElem, this.transform.rotation.eulerAngles));

			foreach (XmlElement child in rootElem.children)
			{
				if (child.tag == "systemObject")
				{
					SystemObject childObject = SystemObject.Parse(child, false);
					childObject.parent = this;
					continue;
				}

				object built = DeserializationFactory.Deserialize(child, this);
				if (built is Component)
				{
					this.AddComponent((Component)built);
				}
				else if (built is AnimationSource)
				{
					this.AddAnimationSource((AnimationSource)built);
				}
				else if (!DeserializationFactory.IsKnownTag(child.tag))
				{
					Console.Get().Write("Unknown element <" + child.tag + "> in object '" + this.id + "'.", false);
				}
			}

			// A keplerian orbit line draws the orbit of the object's own Keplerian source.
			foreach (Component component in this._components)
			{
				OrbitLine orbitLine = component as OrbitLine;
				if (orbitLine != null && orbitLine.orbitType == "keplerian" && orbitLine.keplerianOrbit == null)
				{
					foreach (AnimationSource source in this._animationSources)
					{
						if (source is KeplerianOrbit)
						{
							orbitLine.keplerianOrbit = (KeplerianOrbit)source;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// "x,y,z" in full double precision (kilometre positions need more digits than a float).
		/// </summary>
		private static Vector3d ParseVector3dAttribute(string name, XmlElement elem, Vector3d defaultValue)
		{
			if (!elem.HasAttr(name))
			{
				return defaultValue;
			}
			string[] parts = elem.GetAttr(name).Split(',');
			double x, y, z;
			System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
			System.Globalization.NumberStyles style = System.Globalization.NumberStyles.Float;
			if (parts.Length == 3 && double.TryParse(parts[0], style, invariant, out x) && double.TryParse(parts[1], style, invariant, out y) && double.TryParse(parts[2], style, invariant, out z))
			{
				return new Vector3d(x, y, z);
			}
			return defaultValue;
		}

		/// <summary>
		/// Runs the animation sources (Update) and the components' Update.
		/// </summary>
		public override void Update()
		{
			foreach (AnimationSource source in this._animationSources.ToArray())
			{
				if (!source.disposed && (this.animationIsActive || source.updateEvenWhileSuppressed))
				{
					source.Update();
				}
			}
			foreach (Component component in this._components.ToArray())
			{
				if (!component.isDisposed && component.isComponentActive)
				{
					component.Update();
				}
			}
		}

		/// <summary>
		/// Runs the animation sources' LateUpdate, after every object's Update.
		/// </summary>
		public void LateUpdate()
		{
			foreach (AnimationSource source in this._animationSources.ToArray())
			{
				if (!source.disposed && (this.animationIsActive || source.updateEvenWhileSuppressed))
				{
					source.LateUpdate();
				}
			}
		}

		/// <summary>
		/// Places the game object for this camera (camera-relative, compressed with distance),
		/// records the real distance and works out suppression. Parents must come first.
		/// </summary>
		public override void PreCameraUpdate(Camera.Camera explorerCamera)
		{
			Vector3 displayPosition;
			double distance;
			float displayDistance, scaleFactor;
			WorldTransform.Transform(this.worldPosition, explorerCamera.transformOrigin, out displayPosition, out distance, out displayDistance, out scaleFactor);

			this.transform.position = displayPosition;
			this.transform.localScale = Vector3.one * (this.objectRadius * scaleFactor);
			this.displayScaleFactor = scaleFactor;
			this.realDistance[explorerCamera] = distance;

			SystemObject parentObject = this.parent;
			bool suppressed = parentObject != null && (parentObject.isSuppressed[explorerCamera] || parentObject.isSuppressingChildren[explorerCamera]);
			this.isSuppressed[explorerCamera] = suppressed;

			double spread = 0.0;
			foreach (SystemObject child in this._children)
			{
				spread = Math.Max(spread, child.localPosition.magnitude);
			}
			double pixelsPerRadian = explorerCamera.pixelViewport.height / (2.0 * Math.Tan(explorerCamera.fieldOfView * 0.5 * Mathf.Deg2Rad));
			bool childrenTooSmall = this._children.Count > 0 && distance > 0.0 && spread / distance * pixelsPerRadian < this.childSuppressionPixelSize;
			this.isSuppressingChildren[explorerCamera] = suppressed || childrenTooSmall;

			foreach (Component component in this._components.ToArray())
			{
				if (!component.isDisposed && component.isComponentActive)
				{
					component.PreCameraUpdate(explorerCamera);
				}
			}
		}

		public override void PostCameraUpdate(Camera.Camera explorerCamera)
		{
			foreach (Component component in this._components.ToArray())
			{
				if (!component.isDisposed && component.isComponentActive)
				{
					component.PostCameraUpdate(explorerCamera);
				}
			}
		}

		/// <summary>
		/// After every camera pass: the animation rests while every camera suppresses the object.
		/// </summary>
		public void UpdateAnimationActivity(IList<Camera.Camera> cameras)
		{
			bool allSuppressed = cameras.Count > 0;
			foreach (Camera.Camera explorerCamera in cameras)
			{
				if (!this.isSuppressed[explorerCamera])
				{
					allSuppressed = false;
				}
			}
			this.animationIsActive = !allSuppressed;
		}

		/// <summary>
		/// Disposes the components, the animation sources and the children still attached, leaves
		/// the parent and the library, and destroys the game object.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					foreach (Component component in this._components.ToArray())
					{
						component.Dispose();
					}
					this._components.Clear();
					foreach (AnimationSource source in this._animationSources.ToArray())
					{
						source.Dispose();
					}
					this._animationSources.Clear();
					foreach (SystemObject child in this._children.ToArray())
					{
						child.Dispose();
					}
					this._children.Clear();

					this.parent = null;
					Application.Get().RemoveObject(this);
				}

				if (this._gameObject != null)
				{
					UnityEngine.Object.Destroy(this._gameObject);
					this._gameObject = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
