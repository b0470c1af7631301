/*
 * Holds an OSC message together with its handler so that Call can run the handler on that message
 * later.
 */
using Norralin.Networking;
using OSC.NET;

public class DelayedCallback
{
   public OscMessage message;
   public OscMessageHandler ah;
   public DelayedCallback(OscMessageHandler _ah, OscMessage _message)
   {
      message = _message;
      ah = _ah;
   }

   public void Call()
   {
      ah(message);

   }
}
