/*
 * Two camera constraints that keep a position beyond a radius around a target object. The radius
 * grows from innerRadius to outerRadius with the angle away from the direction toward a second,
 * surface object. Check returns true for positions beyond the outer sphere or beyond that
 * angle-dependent radius, and throws once either object is gone. It also stores the
 * target-to-surface vector for the escape property. The sigmoid version blends the radii smoothly
 * around an angle in radians; the cubic version works on one minus the cosine and rejects
 * positions past its limit outright.
 */
using System;
using Explorer;
using Explorer.Objects;
using UnityEngine;

namespace Explorer.Camera
{
    public class RadialSigmoidConstraint : ICameraConstraint
    {
		private WeakSystemObject _target;
		private WeakSystemObject _normal;
		public double innerRadius;
		public double outerRadius;
		private double range;
		private double r;
		private double innerR;
		private double scale;
		private double scaleV;
		
		public
        RadialSigmoidConstraint(
			SystemObject center,
			SystemObject surface,
			double inner,
			double outer,
			double angle,
			double innerAngle = -1,
			double scaleV = 100.0
			)
		{
			target = center;
			normal = surface;
			innerRadius = inner;
			outerRadius = outer;
			range = outer - inner;
			r = angle;
			innerR = innerAngle;
			// The -theta factor in Check turns this into scaleV·theta/r, so the sigmoid input is
			// zero exactly at theta = r.
			scale = -scaleV / r;
			this.scaleV = scaleV;
		}
		public bool
		isActive
		{
			get
			{
				return true;
			}
		}
		public SystemObject target
		{
			get
			{
				return _target;
			}
			set
			{
				_target = value;
			}
		}
		public SystemObject normal
		{
			get
			{
				return _normal;
			}
			set
			{
				_normal = value;
			}
		}

		private Vector3d _escape;
		public bool Check(Vector3d position, Quaternion orientation)
		{
			if(target == null || normal == null)
			{
				throw new ApplicationException("Camera constraint's target does not exist!");
			}
			
			Vector3d toPos = position - target.worldPosition;
			if(toPos.sqrMagnitude > outerRadius * outerRadius)
			{
				return true;
			}
			
			Vector3d f = normal.worldPosition - target.worldPosition;
			_escape = f;
			
			// The angle in radians from the cross-product length (its sine) and the dot product (its
			// cosine): 0 along the surface direction, pi opposite it.
			double theta = Math.Atan2(Vector3d.Cross(f.normalized, toPos.normalized).magnitude, Vector3d.Dot(f.normalized, toPos.normalized));
			
			// Theta from Atan2 is never negative here, so the default innerAngle of -1 never takes
			// this shortcut. A non-negative innerAngle accepts any position inside the outer
			// sphere that lies within that angle.
			if(theta <= innerR)
			{
				return true;
			}
			
			// _x equals scaleV·(theta/r − 1). With scaleV 100 and r 0.5: theta 0.5 gives 0 and a
			// scaler of 0.5, a radius halfway between; theta 0.45 gives -10, a scaler near 0 and
			// the inner radius; theta 0.55 gives 10, a scaler near 1 and the outer radius.
			double _x = scale * (-theta) - scaleV;
			double scaler = 1.0 - 1.0/(1.0 + Math.Exp(_x));
			
			double targetRadius = innerRadius + range * (scaler);
			
			return toPos.sqrMagnitude > targetRadius * targetRadius;
				
		}
		
		public Vector3d escape {
			get {
				return _escape;
			}
		}
    }
	
	
    public class RadialCubicConstraint : ICameraConstraint
    {
		private WeakSystemObject _target;
		private WeakSystemObject _normal;
		public double innerRadius;
		public double outerRadius;
		private double range;
		private double r;
		
		private double mapping;
		private double c1, c2, c3, c4;
		
		public
        RadialCubicConstraint(
			SystemObject center,
			SystemObject surface,
			double inner,
			double outer,
			double angle
			)
		{
			target = center;
			normal = surface;
			innerRadius = inner;
			outerRadius = outer;
			range = outer - inner;
			r = angle;
			
			// With c1 0.4/r³ and c2 0.6/r², x = r gives 0.4 + 0.6, so scaler reaches 1 at that edge.
			c1 = 0.4 / Math.Pow(r, 3);
			c2 = 0.6 / Math.Pow(r, 2);
			c3 = 0;
			c4 = 0; 
			
			
			
		}
		public bool
		isActive
		{
			get
			{
				return true;
			}
		}
		public SystemObject target
		{
			get
			{
				return _target;
			}
			set
			{
				_target = value;
			}
		}
		
		public SystemObject normal
		{
			get
			{
				return _normal;
			}
			set
			{
				_normal = value;
			}
		}
	
		private Vector3d _escape;
		public bool Check(Vector3d position, Quaternion orientation)
		{
			if(target == null || normal == null)
			{
				throw new ApplicationException("Camera constraint's target does not exist!");
			}
			
			Vector3d toPos = position - target.worldPosition;
			if(toPos.sqrMagnitude > outerRadius * outerRadius)
			{
				return true;
			}
				
			Vector3d f = normal.worldPosition - target.worldPosition;
			_escape = f;
			
			double theta = Vector3d.Dot(f.normalized, toPos.normalized);
			// Theta here is a cosine, not an angle. Positions whose 1 − cosine exceeds r less
			// 0.0000005 fail even inside the outer sphere.
			if(theta < 1.0000005 - r)
			{
				return false;
			}
				
			double _x = 1.0 - theta;
			// With r 0.2 and _x 0.1: 0.4/0.008·0.001 + 0.6/0.04·0.01 = 0.05 + 0.15 = 0.2, so the
			// radius sits a fifth of the way from inner to outer.
			double scaler = c1 * Math.Pow(_x, 3) + c2 * Math.Pow(_x, 2) + c3*_x + c4;
			
			double targetRadius = innerRadius + scaler*(range);
			
			
			// Writes one diagnostic line to the console on every Check that gets this far.
			Console.Get().Write("C: " + toPos.magnitude + " D: " + theta + " F: " + scaler + " PT: "+targetRadius + " -> " + (toPos.sqrMagnitude > targetRadius * targetRadius));

			return toPos.sqrMagnitude > targetRadius * targetRadius;
		}
		
		public Vector3d escape {
			get {
				return _escape;
			}		
		}
    }
}
