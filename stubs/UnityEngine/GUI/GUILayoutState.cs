// Stand-in for the Unity engine: the positions GUI groups, windows and GUILayout place controls at.
// Layout is one plain pass: controls stack down a column, or along a row inside
// BeginHorizontal; flexible space takes no room.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class GUILayoutState
	{
		private sealed class Group
		{
			public bool horizontal;
			public float x, y, cursor, width, height;

			public Rect Place(Vector2 size, RectOffset margin)
			{
				Vector2 at = next;
				Advance(size.x + margin.horizontal, size.y + margin.vertical);
				return new Rect(at.x + margin.left, at.y + margin.top, size.x, size.y);
			}

			public void Advance(float w, float h)
			{
				if (horizontal)
				{
					cursor += w;
					width = cursor;
					height = Mathf.Max(height, h);
				}
				else
				{
					cursor += h;
					height = cursor;
					width = Mathf.Max(width, w);
				}
			}

			public Vector2 next { get { return horizontal ? new Vector2(x + cursor, y) : new Vector2(x, y + cursor); } }
		}

		/// <summary>Screen position of each open group or window; the top is where local rects start.</summary>
		private static readonly Stack<Vector2> origins = new Stack<Vector2>();
		/// <summary>One stack of layout groups per open window (the bottom one is the screen's).</summary>
		private static readonly Stack<Stack<Group>> layouts = new Stack<Stack<Group>>();

		public static Vector2 origin { get { return origins.Count == 0 ? Vector2.zero : origins.Peek(); } }

		public static void Reset()
		{
			origins.Clear();
			layouts.Clear();
		}

		public static void PushOrigin(Rect localRect)
		{
			Vector2 o = origin;
			origins.Push(new Vector2(o.x + localRect.x, o.y + localRect.y));
		}

		public static void PopOrigin()
		{
			if (origins.Count > 0)
				origins.Pop();
		}

		private static Stack<Group> groups
		{
			get
			{
				if (layouts.Count == 0)
					BeginArea(Vector2.zero);
				return layouts.Peek();
			}
		}

		/// <summary>Starts a new column at this local position (the screen, or a window's content).</summary>
		public static void BeginArea(Vector2 position)
		{
			Stack<Group> stack = new Stack<Group>();
			Group root = new Group();
			root.x = position.x;
			root.y = position.y;
			stack.Push(root);
			layouts.Push(stack);
		}

		public static void EndArea()
		{
			if (layouts.Count > 0)
				layouts.Pop();
		}

		public static Rect Place(Vector2 size, RectOffset margin)
		{
			return groups.Peek().Place(size, margin);
		}

		public static void BeginGroup(bool horizontal)
		{
			Vector2 at = groups.Peek().next;
			Group group = new Group();
			group.horizontal = horizontal;
			group.x = at.x;
			group.y = at.y;
			groups.Push(group);
		}

		public static void EndGroup()
		{
			Stack<Group> stack = groups;
			if (stack.Count <= 1)
				return;
			Group done = stack.Pop();
			stack.Peek().Advance(done.width, done.height);
		}
	}
}
