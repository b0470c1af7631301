// Stand-in for the Unity engine: the scene members the viewer's objects use. Legacy particles
// (ParticleEmitter keeps the emitted particles; ParticleRenderer holds its settings and a default
// particle material), mesh index lists with a topology (for line meshes) and GUITexture's pixel
// inset. Nothing is drawn or simulated: particles stay where they are put.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Particle
	{
		public Vector3 position { get; set; }
		public Vector3 velocity { get; set; }
		public float size { get; set; }
		public float energy { get; set; }
		public float startEnergy { get; set; }
		public Color color { get; set; }
	}

	public partial class ParticleEmitter : Component
	{
		private readonly List<Particle> emitted = new List<Particle>();

		public bool emit { get; set; } = true;
		public float minSize { get; set; }
		public float maxSize { get; set; }
		public float minEnergy { get; set; }
		public float maxEnergy { get; set; }
		public float minEmission { get; set; }
		public float maxEmission { get; set; }
		public Vector3 localVelocity { get; set; }
		public Vector3 rndVelocity { get; set; }
		public bool useWorldSpace { get; set; }

		/// <summary>A copy of the particles; edits take effect when assigned back.</summary>
		public Particle[] particles {
			get { return emitted.ToArray(); }
			set { emitted.Clear(); if (value != null) emitted.AddRange(value); }
		}

		public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) {
			Particle p = new Particle();
			p.position = pos;
			p.velocity = velocity;
			p.size = size;
			p.energy = energy;
			p.startEnergy = energy;
			p.color = color;
			emitted.Add(p);
		}
	}

	public partial class EllipsoidParticleEmitter : ParticleEmitter
	{
	}

	public partial class ParticleRenderer : Renderer
	{
		public float maxParticleSize { get; set; } = 0.25f;

		public ParticleRenderer() { sharedMaterial = new Material(Shader.Find("Particles/Additive")); }
	}

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public partial class Mesh
	{
		private readonly Dictionary<int, int[]> subMeshIndices = new Dictionary<int, int[]>();
		private readonly Dictionary<int, MeshTopology> subMeshTopologies = new Dictionary<int, MeshTopology>();

		public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
			int[] copy = (int[])indices.Clone();
			subMeshIndices[submesh] = copy;
			subMeshTopologies[submesh] = topology;
			if (submesh == 0 && topology == MeshTopology.Triangles) triangles = copy;
		}

		public int[] GetIndices(int submesh) {
			int[] indices;
			if (subMeshIndices.TryGetValue(submesh, out indices)) return (int[])indices.Clone();
			return submesh == 0 ? (int[])triangles.Clone() : new int[0];
		}

		public MeshTopology GetTopology(int submesh) {
			MeshTopology topology;
			return subMeshTopologies.TryGetValue(submesh, out topology) ? topology : MeshTopology.Triangles;
		}
	}

	public partial class GUITexture
	{
		/// <summary>Pixel offsets of the image from its transform's viewport point.</summary>
		public Rect pixelInset;
	}
}
