/*
 * Keeps one lazily created instance that owns a fixed toolbox of tools keyed by string id, tracks
 * which one is active, and forwards the per-frame Update to it. Tools push selection callbacks
 * onto a stack. Each object selection, whether forced through ForceSelect or taken from
 * SelectionManager, pops and invokes the most recently pushed callback, but only while a tool is
 * active. Deactivating the tool discards any callbacks still waiting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Explorer;
using Explorer.Tools;
using Explorer.Objects;

using EcmaScript;

namespace Explorer {
public class ToolsManager {
	/* Instance and Init Stuff */
	private static ToolsManager instance = null;
	public static ToolsManager Get () {
		if(instance == null) {
			instance = new ToolsManager();
		}
		return instance;
	}
	private ToolsManager () {
		toolbox = new Dictionary<string, Tool>();
		selectionOverrides = new Stack<Tool.SelectionOverride>();

		InitializeToolBox();
	}
	private Dictionary<string, Tool> toolbox;

	private void InitializeToolBox() {
		toolbox.Add("ruler", new Ruler());
		toolbox.Add("angleruler", new AngleRuler());
	}

	private string _currentActiveToolId = string.Empty;

	private Tool _currentActiveTool;
	private Stack<Tool.SelectionOverride> selectionOverrides;

	[ExposedMember]
	public string currentActiveToolId { get { return _currentActiveToolId; } }
	[ExposedMember]
	public Tool currentActiveTool { get { return _currentActiveTool; } }
	[ExposedMember]
	public bool isAToolActive { get { return _currentActiveTool != null; } }
	[ExposedMember]
	public bool isWaitingForSelection { get { return selectionOverrides.Count > 0; } }
	[ExposedMember]
	public int numOfSelectionsExpected { get { return selectionOverrides.Count; } }

	[ExposedFunction]
	public void ForceSelect(SystemObject selectionObject){
		// Callbacks are consumed last-in first-out, so the one pushed last receives the first
		// selection, and a selection with no callback waiting is ignored.
		if(isAToolActive && selectionOverrides.Count > 0){
			Tool.SelectionOverride thisOverride = selectionOverrides.Pop();

			thisOverride(selectionObject);
		}
	}

	public void ActOnObjectSelection(){
		if(isAToolActive && selectionOverrides.Count > 0){
			Tool.SelectionOverride thisOverride = selectionOverrides.Pop();

			thisOverride(SelectionManager.Get().selected);
		}
	}

	public void AddSelectionOverride(Tool.SelectionOverride thisOverride){
		selectionOverrides.Push(thisOverride);
	}

	private void ClearSelectionOverrides(){
		selectionOverrides.Clear ();
	}

	[ExposedFunction]
	public void ActivateTool(string toolId){
		// Unknown ids are ignored and leave the current tool running. A known id first deactivates
		// the current tool, even if it is the same one, so re-activating a tool restarts it.
		if(toolbox.ContainsKey(toolId)){
			if(isAToolActive == true){
				DeactivateTool();
			}

			toolbox[toolId].Activate();
			_currentActiveToolId = toolId;
			_currentActiveTool = toolbox[toolId];
		}
	}

	[ExposedFunction]
	public void DeactivateTool(){
		if(isAToolActive){
			_currentActiveTool.Deactivate();
			this._currentActiveToolId = string.Empty;
			this._currentActiveTool = null;
			ClearSelectionOverrides();
		}
	}

	public void Update(){
		if(_currentActiveTool != null){
			_currentActiveTool.Update();
		}
	}
}
}
