// Stand-in for the Unity engine: the scene members the viewer's objects use. Legacy particles
// (ParticleEmitter keeps the emitted particles; ParticleRenderer holds its settings and a default
// particle material) and a mesh's per-submesh topology (for line meshes). Nothing is drawn or
// simulated: particles stay where they are put.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Particle
	{
		public Vector3 position;
		public float size;
		public Color color;
	}

	public partial class ParticleEmitter : Component
	{
		private readonly List<Particle> emitted = new List<Particle>();

		/// <summary>Emitter settings the viewer sets; the stand-in emits only through Emit.</summary>
		public bool emit, useWorldSpace;
		public float minSize, maxSize, minEnergy, maxEnergy, minEmission, maxEmission;
		public Vector3 localVelocity, rndVelocity;

		/// <summary>A copy of the particles; edits take effect when assigned back.</summary>
		public Particle[] particles {
			get { return emitted.ToArray(); }
			set { emitted.Clear(); if (value != null) emitted.AddRange(value); }
		}

		/// <summary>Adds one particle; velocity and energy play no part as nothing moves or ages.</summary>
		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) {
			emitted.Add(new Particle { position = pos, size = size, color = color });
		}
	}

	public partial class EllipsoidParticleEmitter : ParticleEmitter
	{
	}

	public partial class ParticleRenderer : Renderer
	{
		public float maxParticleSize;

		public ParticleRenderer() { sharedMaterial = new Material(Shader.Find("Particles/Additive")); }
	}

	public enum MeshTopology { Triangles = 0, Lines = 3 }

	public partial class Mesh
	{
		private readonly Dictionary<int, MeshTopology> subMeshTopologies = new Dictionary<int, MeshTopology>();

		/// <summary>Keeps the submesh's topology; the indices themselves are not drawn or read back.</summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
			subMeshTopologies[submesh] = topology;
		}

		public MeshTopology GetTopology(int submesh) {
			MeshTopology topology;
			return subMeshTopologies.TryGetValue(submesh, out topology) ? topology : MeshTopology.Triangles;
		}
	}
}
