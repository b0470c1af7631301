/*
 * Sets its parent's local position from a pose held by the precise application's world. Each
 * Update transfers the explorer animation frame to the pose database and finds the unity object
 * named unityObjectName. It then calls UpdateTransformToFramePoseMatrix with the r and x strings
 * and converts the fourth column of that object's mx_cc_oo to an explorer position.
 */
namespace Explorer.Animation
{
	using System;

	using UnityEngine;
	using Common.Xml;
	using Common.Time;
	using Explorer.Objects;
	using EcmaScript;

	using Precise;

	public class PoseDBPosition : AnimationSource
	{
		#region Variables

		[ExposedMember]
		public string r;

		[ExposedMember]
		public string x;

		[ExposedMember]
		public string unityObjectName;

		/// <summary>
		/// Always true, so this source keeps updating while suppressed.
		/// </summary>
		[ExposedMember]
		public override bool updateEvenWhileSuppressed { get { return true; } }

		private UnityObject unityObject;
		#endregion
		
		public PoseDBPosition(SystemObject parentBody) : base(parentBody)
		{}

		public static PoseDBPosition Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if(parentSystemObject != null)
			{
				PoseDBPosition source = new PoseDBPosition(parentSystemObject);
				source.Parse(rootElem);
				return source;
			}
			
			return null;
		}
		
		#region Animationsource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				this.r = XmlParser.ParseStringAttribute("r", rootElem, r);
				this.x = XmlParser.ParseStringAttribute("x", rootElem, x);
				this.unityObjectName = XmlParser.ParseStringAttribute("unityObjectName", rootElem, unityObjectName);

				base.Parse(rootElem);
			}
		}
		
		public override void Update()
		{
			if(parent == null) throw new System.ApplicationException("Animation source lost parent!");

			Explorer.Application.Get().preciseApplication.TransferExplorerAnimationFramePoseDatabase();

			// The search repeats every frame until a match is found. With several matches the last
			// one is kept, and with none the parent's position is left unchanged.
			if(unityObject == null)
			{
				foreach(UnityObject uo in Explorer.Application.Get().preciseApplication.world.unityObjects)
				{
					if(uo.name == unityObjectName)
					{
						unityObject = uo;
					}
				}
			}

			if(unityObject != null)
			{
				unityObject.UpdateTransformToFramePoseMatrix(r, x);
				Ranger.Vector3 newPosition = (Ranger.Vector3)unityObject.mx_cc_oo.GetColumn(3);

				parent.localPosition = Precise.ExplorerApplication.PrecisePositionToExplorerPosition(newPosition);
			}
		}

		public override void LateUpdate()
		{
		}
		#endregion
	}
}
