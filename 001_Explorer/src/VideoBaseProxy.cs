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
	void Disable ()
	{
		vb.Disable();	
	}
	void Enable ()
	{
		vb.Enable();	
	}
	void Destroy (){

		vb.Destroy();	
	}
}
