/*
 * Rotates its parent each frame through an ordered list of actions. Each action turns a vector
 * fixed in the parent onto a world direction: another object's own vector, the direction to that
 * object, or that object's velocity. Actions come from the XML node's child elements, with the tag
 * as the type, or from AddAction at run time. They apply in list order, so each starts from the
 * rotation the earlier ones left.
 */
namespace Explorer.Animation
{
	using System;
	
	using UnityEngine;
	
	using Explorer.Objects;
	using Common.Xml;
	
	using EcmaScript;

	public class Orient : AnimationSource
	{
		private enum Type
		{
			alignToObject,
			pointAtObject,
			alignToVelocity,
		}

		private class Action
		{
			public Type type;

			[ExposedMember]
			public SystemObject target;
			[ExposedMember]
			public Vector3 localVector = new Vector3(1f, 0f, 0f);
			[ExposedMember]
			public string targetId = string.Empty;
			[ExposedMember]
			public Vector3 targetVector = new Vector3(1f, 0f, 0f);
		}
		
		private System.Collections.Generic.List<Action> actions = new System.Collections.Generic.List<Action>();

		public Orient(SystemObject parentBody) : base(parentBody)
		{}
		
		[ExposedFunction]
		private Action GetActionByIndex(int index)
		{
			if(index < 0 || actions.Count <= index) return null;
			return actions[index];
		}

		[ExposedFunction]
		public void AddAction(string type, Vector3 localVector, string targetId, Vector3 targetVector)
		{
			Action action = new Action();
			// An unrecognised type string leaves the enum at its default, alignToObject.
			if(type == "alignToObject") action.type = Type.alignToObject;
			else if(type == "pointAtObject") action.type = Type.pointAtObject;
			else if(type == "alignToVelocity") action.type = Type.alignToVelocity;
			action.localVector = localVector;
			action.targetId = targetId;
			action.targetVector = targetVector;
			actions.Add(action);
		}

		[ExposedFunction]
		public void RemoveActionByIndex(int index)
		{
			if(index < 0 || actions.Count <= index) throw new System.ApplicationException("Animation source lost parent!");
			actions.RemoveAt(index);
		}
		
		public static Orient Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if(parentSystemObject != null)
			{
				Orient orient = new Orient(parentSystemObject);
				orient.Parse(rootElem);
				return orient;
			}
			
			return null;
		}

		#region Animationsource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				foreach(XmlElement child in rootElem.children)
				{
					string type = child.tag;
					// Vectors missing from the XML default to zero, not to Action's (1,0,0)
					// defaults, and a zero localVector produces no rotation.
					Vector3 localVector = XmlParser.ParseVector3Attribute("localVector", child, Vector3.zero);
					string targetId = XmlParser.ParseStringAttribute("target", child, string.Empty);
					Vector3 targetVector = XmlParser.ParseVector3Attribute("targetVector", child, Vector3.zero);

					AddAction(type, localVector, targetId, targetVector);
				}

				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(parent == null) throw new System.ApplicationException("Animation source lost parent!");
		}

		public override void LateUpdate()
		{
			foreach(Action action in actions)
			{
				// The lookup repeats every frame while the target is missing, and so does the
				// console message.
				if(action.targetId != string.Empty && action.target == null)
				{
					action.target = Explorer.Application.Get().GetObjectById(action.targetId);

					if(action.target == null)
					{
						Explorer.Console.Get().Write("Object '" + action.targetId + "' not found for Orient action for object '" + parent.id + "'.", false);
					}
				}

				Vector3 source = parent.transform.TransformDirection(action.localVector);
				// Stays zero when the target is unresolved, which makes the cross product zero and
				// turns the action into a no-op.
				Vector3 target = Vector3.zero;

				if(action.type == Type.alignToObject && action.target != null)
				{
					target = action.target.transform.TransformDirection(action.targetVector);
				}
				else if(action.type == Type.pointAtObject && action.target != null)
				{
					target = (Vector3)(action.target.worldPosition - parent.worldPosition).normalized;
				}
				else if(action.type == Type.alignToVelocity && action.target != null)
				{
					target = action.target.worldVelocity.normalized.ToVector3();
				}
				
				Quaternion deltaRotation = Quaternion.identity;
				// Parallel and opposite vectors both give a near-zero cross product, so an
				// opposite pair is left unrotated rather than flipped.
				if(Vector3.Cross(source, target).magnitude > 0.0001d)
				{
					deltaRotation = Quaternion.FromToRotation(source, target);
				}

				// Multiplying on the left applies the turn in world space, the space where source
				// and target were computed.
				parent.transform.rotation = deltaRotation * parent.transform.rotation;
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{}
			}
			
			base.Dispose(disposing);
		}
		#endregion
	}
}
