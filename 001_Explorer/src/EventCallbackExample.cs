/*
 * Hooks logging handlers onto Omnity's static reload, in-memory config load and window-resize
 * events, plus the instance's GUI-end event, when the component starts, and unhooks them all on
 * destroy. The instance event is attached only if Omnity.anOmnity already exists at Start;
 * otherwise an error is logged and it is never attached.
 */
using UnityEngine;

public class EventCallbackExample : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        Omnity.onReloadStartCallback += StartCallback;
        Omnity.onReloadEndCallback += EndCallback;
        Omnity.onLoadInMemoryConfigStart += OnLoadInMemoryConfigStart;
        Omnity.onResizeWindowFunctionCallback += OnResizeWindowFunctionCallback;
        
        // onGUIEnd belongs to the instance, so it can only be hooked when an instance exists
        // during Start; nothing retries later.
        if (Omnity.anOmnity != null)
        {
            Omnity.anOmnity.onGUIEnd += OnGUIEnd;
        }
        else
        {
            Debug.LogError("WARNING NOT CONNECTED YET");
        }
    }

    void OnDestroy()
    {
        // The static events outlive this component, so the handlers are removed here to stop calls
        // into a destroyed object.
        Omnity.onReloadStartCallback -= StartCallback;
        Omnity.onReloadEndCallback -= EndCallback;
        Omnity.onLoadInMemoryConfigStart -= OnLoadInMemoryConfigStart;
        Omnity.onResizeWindowFunctionCallback -= OnResizeWindowFunctionCallback;
        if (Omnity.anOmnity != null) Omnity.anOmnity.onGUIEnd -= OnGUIEnd;
    }

    void StartCallback(Omnity om)
    {
        Debug.Log("StartCallback");
    }

    void EndCallback(Omnity om)
    {
        Debug.Log("EndCallback");
    }

    void OnLoadInMemoryConfigStart(Omnity om)
    {
        Debug.Log("OnLoadInMemoryConfigStartCallback");
    }

    void OnGUIEnd(Omnity om)
    {
        Debug.Log("OnGUIEnd");
    }

    void OnResizeWindowFunctionCallback(Omnity om)
    {
        Debug.Log("Warning Use easyMultiDisplay TO make this connection!  this must be single cast");
    }
    // Update is called once per frame
    void Update()
    {

    }
}
