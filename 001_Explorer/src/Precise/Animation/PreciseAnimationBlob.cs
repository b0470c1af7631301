/*
 * Reads time-tagged samples from a DataBlob and interpolates them at any time. AnimationBlob takes
 * its metadata from the base class's header strings, then reads dataPointCount records from data
 * through the subclass's ParseDataPointFromBinaryStream. GetStraddleDataPoints finds the two
 * samples around a time and a blend fraction. PositionVelocityAnimationBlob blends position with a
 * cubic Hermite spline using the velocities and blends velocity linearly; QuaternionAnimationBlob
 * slerps orientation and turns it into a matrix. The search assumes the samples are in ascending
 * time order.
 */
using System;
using System.Globalization;
using System.IO;

using Ranger;

namespace Precise.Animation
{
	public abstract class AnimationBlob : DataBlob
	{
		public int naifId;
		public String frame = "";
		public int dataPointCount;
		public Double startTime;
		public Double endTime;
		public DataPoint[] dataPoints;

		/// <summary>
		/// Header lines with none of the listed prefixes are ignored, and a missing count leaves
		/// dataPointCount at 0 and an empty array. The overridden parser runs inside this base
		/// constructor, before any subclass constructor body, so an override must not rely on
		/// subclass state.
		/// </summary>
		public AnimationBlob (System.IO.Stream stream) : base(stream)
		{
			foreach (String header in headers) {
				if (header.StartsWith("'naif_id',")) {
					naifId = int.Parse(header.Remove(0, "'naif_id',".Length));
				} else if (header.StartsWith("'frame',")){
					frame = header.Remove(0, "'frame',".Length);
				} else if (header.StartsWith("'data_point_count',")) {
					dataPointCount = int.Parse(header.Remove(0, "'data_point_count',".Length));
				} else if (header.StartsWith("'start_time_j2000',")) {
					startTime = Double.Parse(header.Remove(0, "'start_time_j2000',".Length), CultureInfo.InvariantCulture);
				} else if (header.StartsWith("'end_time_j2000',")) {
					endTime = Double.Parse(header.Remove(0, "'end_time_j2000',".Length), CultureInfo.InvariantCulture);
				}
			}
			// Every data point starts with at least one Double (its time)
			if (dataPointCount < 0 || dataPointCount > data.Length / sizeof(Double)) {
				throw new FormatException("Invalid data point count: " + dataPointCount);
			}
			dataPoints = new DataPoint[dataPointCount];
			MemoryStream s = new MemoryStream(data);
			BinaryReader binReader = new BinaryReader(s);
			// Records are read back to back with no separator; a position-velocity record takes 56
			// bytes and a quaternion record 40, and a data block too short for the count makes
			// BinaryReader throw.
			for (int i = 0; i < dataPointCount; i++) {
				dataPoints[i] = ParseDataPointFromBinaryStream(binReader);
			}
		}
		
		public abstract DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader);
		
		/// <summary>
		/// Needs at least one sample. Before the first sample both outputs are the first one with
		/// lerpValue 1.0, and at or after the last both are the last with 0.0. Otherwise it returns
		/// the first sample later than time and the one before it. With sample times 0, 10 and 20,
		/// a time of 15 gives samples 10 and 20 with 0.5, and a time of exactly 10 gives 10 and 20
		/// with 0.0.
		/// </summary>
		public void GetStraddleDataPoints(Double time, out Double lerpValue, out DataPoint beforeDataPoint,
			out DataPoint afterDataPoint)
		{
			if (time < dataPoints[0].time) {
				lerpValue = 1.0;
				beforeDataPoint = dataPoints[0];
				afterDataPoint = dataPoints[0];
			} else if (time >= dataPoints[dataPoints.Length - 1].time)
			{
				lerpValue = 0.0;
				beforeDataPoint = dataPoints[dataPoints.Length - 1];
				afterDataPoint = dataPoints[dataPoints.Length - 1];
			} else {
				// In this branch some sample is later than time and the first sample is not, so
				// the loop always sets afterIdx to at least 1.
				int afterIdx = 1;
				for (int i = 0; i < dataPoints.Length; i++) {
					if (dataPoints[i].time > time) {
						afterIdx = i;
						break;
					}
				}
				beforeDataPoint = dataPoints[afterIdx - 1];
				afterDataPoint = dataPoints[afterIdx];
				lerpValue = (time - beforeDataPoint.time) / (afterDataPoint.time - beforeDataPoint.time);
			}
			
		}
	}

	public class PositionVelocityAnimationBlob : AnimationBlob
	{
		public PositionVelocityAnimationBlob(System.IO.Stream stream) : base(stream)
		{
		}
		
		public override DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader)
		{
			return PositionVelocityDataPoint.FromBinaryStream(binReader);
		}
		
		/// <summary>
		/// The clamps compare against the header's start and end times, not the sample times.
		/// </summary>
		public Double3 GetPosition(double time)
		{
			// Allow clamping outside of the start and end times
			if (time <= startTime) {
				return (dataPoints[0] as PositionVelocityDataPoint).position;
			} else if (time >= endTime) {
				return (dataPoints[dataPointCount - 1] as PositionVelocityDataPoint).position;
			}
			
			Double lerpValue;
			DataPoint before, after;
			GetStraddleDataPoints(time, out lerpValue, out before, out after);
			
			// The velocities are scaled by the interval length because the spline parameter runs
			// from 0 to 1 across it; a 60-second gap with velocity (1, 0, 0) gives the tangent
			// (60, 0, 0).
			Double timeDiff = after.time - before.time;
			PositionVelocityDataPoint beforeState = before as PositionVelocityDataPoint;
			PositionVelocityDataPoint afterState = after as PositionVelocityDataPoint;
			return CubicHermiteSpline.StaticInterpolate(beforeState.position, 
					beforeState.velocity * timeDiff, afterState.position, afterState.velocity * timeDiff, lerpValue);
		}
		
		public Double3 GetVelocity(double time)
		{
			// Allow clamping outside of the start and end times
			if (time <= startTime) {
				return (dataPoints[0] as PositionVelocityDataPoint).velocity;
			} else if (time >= endTime) {
				return (dataPoints[dataPointCount - 1] as PositionVelocityDataPoint).velocity;
			}
			
			Double lerpValue;
			DataPoint before, after;
			GetStraddleDataPoints(time, out lerpValue, out before, out after);
			
			PositionVelocityDataPoint beforeState = before as PositionVelocityDataPoint;
			PositionVelocityDataPoint afterState = after as PositionVelocityDataPoint;
			// Velocity is blended linearly between the two samples, not taken from the spline's
			// derivative.
			return Double3.Lerp(beforeState.velocity, afterState.velocity, lerpValue);
		}
	}

	public class QuaternionAnimationBlob : AnimationBlob
	{
		public QuaternionAnimationBlob (System.IO.Stream stream) : base(stream)
		{
		}
		
		public override DataPoint ParseDataPointFromBinaryStream(BinaryReader binReader)
		{
			return QuaternionDataPoint.FromBinaryStream(binReader);
		}
		
		/// <summary>
		/// There is no start or end clamp here; outside the samples GetStraddleDataPoints returns
		/// the same sample twice, so the first or last orientation is used.
		/// </summary>
		public Ranger.Matrix3x3 GetRotationMatrix(double time)
		{
			Double lerpValue;
			DataPoint before, after;
			GetStraddleDataPoints(time, out lerpValue, out before, out after);
			
			var beforeOrientation = (before as QuaternionDataPoint).quaternion;
			var afterOrientation = (after as QuaternionDataPoint).quaternion;
			// Both Double4 samples are converted to quaternions and blended by lerpValue; the
			// result goes back to a Double4, from which cspice.q2m_rn fills mat.
			var quat = Quaternion.SlerpWillPerone (beforeOrientation.ToQuaternion (), afterOrientation.ToQuaternion (), lerpValue);
			
			Matrix3x3 mat;
			cspice.q2m_rn (quat.ToDouble4 (), out mat);
			return mat;
		}
	}
	
	public abstract class DataPoint
	{
		/// <summary>
		/// Set by each subclass constructor; GetStraddleDataPoints compares and subtracts these
		/// values.
		/// </summary>
		public Double time;
		
		protected DataPoint()
		{
		}
	}
	
	public class PositionVelocityDataPoint : DataPoint
	{
		public Double3 position;
		public Double3 velocity;
		
		public PositionVelocityDataPoint(Double t, Double x, Double y, Double z, Double vx, Double vy, Double vz)
		{
			time = t;
			position = new Double3(x, y, z);
			velocity = new Double3(vx, vy, vz);
		}
		
		/// <summary>
		/// Reads seven little-endian doubles in the order time, x, y, z, vx, vy, vz, 56 bytes in
		/// all.
		/// </summary>
		public static PositionVelocityDataPoint FromBinaryStream(BinaryReader binReader)
		{
			var time = binReader.ReadDouble();
			var x = binReader.ReadDouble();
			var y = binReader.ReadDouble();
			var z = binReader.ReadDouble();
			var vx = binReader.ReadDouble();
			var vy = binReader.ReadDouble();
			var vz = binReader.ReadDouble();
			return new PositionVelocityDataPoint(time, x, y, z, vx, vy, vz);
		}
		
		public override String ToString()
		{
			return String.Format("{0:g}, {1:s}, {2:s}", time, position.ToString(), velocity.ToString());
		}
	}
	
	public class QuaternionDataPoint : DataPoint
	{
		public Double4 quaternion;
		
		public QuaternionDataPoint(Double t, Double x, Double y, Double z, Double w)
		{
			time = t;
			quaternion = new Double4(x, y, z, w);
		}
		
		/// <summary>
		/// Reads five little-endian doubles in the order time, x, y, z, w, 40 bytes in all.
		/// </summary>
		public static QuaternionDataPoint FromBinaryStream(BinaryReader binReader)
		{
			var time = binReader.ReadDouble();
			var x = binReader.ReadDouble();
			var y = binReader.ReadDouble();
			var z = binReader.ReadDouble();
			var w = binReader.ReadDouble();
			return new QuaternionDataPoint(time, x, y, z, w);
		}
		public override String ToString()
		{
			return String.Format("{0:g}, {1:s}", time, quaternion.ToString());
		}
	}
}
