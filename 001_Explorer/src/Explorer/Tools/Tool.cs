/*
 * Abstract base for interactive tools: subclasses implement Activate, Deactivate and the per-frame
 * Update, and set the protected selecting and displaying flags that the exposed read-only
 * properties report.
 */
using UnityEngine;
using System;

using Explorer.Objects;

using EcmaScript;

namespace Explorer.Tools{
	public abstract class Tool : IDisposable {
		public delegate void SelectionOverride(SystemObject sysBody);

		[ExposedMember] public bool isToolRulerOn = false;
		[ExposedMember] public bool isLineBetweebObjects = false;

		/* Tool state flags */
		[ExposedMember]
		public bool isCurrentlySelecting { get { return _isCurrentlySelecting; } }
		[ExposedMember]
		public bool isCurrentlyDisplaying { get { return _isCurrentlyDisplaying; } }
		[ExposedMember]
		public bool isActive { get { return _isCurrentlySelecting || _isCurrentlyDisplaying; } }
		protected bool _isCurrentlySelecting = false;
		protected bool _isCurrentlyDisplaying = false;

		public abstract void Activate();
		public abstract void Deactivate();
		public abstract void Update();

		#region -------------------- IDisposable Implementation --------------------
		protected bool disposed = false;
		public void Dispose(){
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Standard dispose pattern: the disposed flag turns repeat calls into no-ops, and
		/// subclasses override this to release their own resources.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(!disposed) {
				if(disposing) {
				}

				disposed = true;
			}
		}
		#endregion
	}
}
