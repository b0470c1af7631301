// Stand-in for the Unity engine: TextEditor's selection and copy/paste, over one process-wide clipboard.
namespace UnityEngine
{
	public partial class TextEditor
	{
		/// <summary>The system copy buffer: one for the whole process.</summary>
		private static string clipboard = string.Empty;

		public GUIContent content = new GUIContent();
		private int pos;
		private int selectPos;

		private string text { get { return content.text ?? string.Empty; } }

		public string SelectedText
		{
			get
			{
				int start = System.Math.Min(pos, selectPos), end = System.Math.Max(pos, selectPos);
				start = System.Math.Min(start, text.Length);
				end = System.Math.Min(end, text.Length);
				return text.Substring(start, end - start);
			}
		}

		public void SelectAll()
		{
			pos = 0;
			selectPos = text.Length;
		}

		/// <summary>Copies the selection to the clipboard; an empty selection leaves it as it was.</summary>
		public void Copy()
		{
			string selected = SelectedText;
			if (selected.Length > 0)
				clipboard = selected;
		}

		/// <summary>Replaces the selection with the clipboard text; false when the clipboard is empty.</summary>
		public bool Paste()
		{
			if (string.IsNullOrEmpty(clipboard))
				return false;
			int start = System.Math.Min(System.Math.Min(pos, selectPos), text.Length);
			int end = System.Math.Min(System.Math.Max(pos, selectPos), text.Length);
			content.text = text.Substring(0, start) + clipboard + text.Substring(end);
			pos = selectPos = start + clipboard.Length;
			return true;
		}
	}
}
