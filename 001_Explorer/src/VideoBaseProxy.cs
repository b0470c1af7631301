using UnityEngine;

/// <summary>
/// Forwards Unity lifecycle calls to a plain VideoBase, which is not itself a component.
/// </summary>
public class VideoBaseProxy : MonoBehaviour
{
	public VideoBase vb; 
	
	void Awake ()
	{
	}
	void Start ()
	{
		vb.Start();
	}
	
	void Update ()
	{
		vb.Update();	
	}
	void OnDisable ()
	{
		vb.Disable();	
	}
	void OnEnable ()
	{
		// Unity calls this inside AddComponent too, before the adder can set vb.
		if (vb != null) vb.Enable();	
	}
	void OnDestroy (){

		vb.Destroy();	
	}
}
