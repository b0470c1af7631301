// The engine stand-in and the application keep global state, so tests run one at a time, and each
// test starts with no documents left open by the one before.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Explorer.Tests.NoOpenDocuments]

namespace Explorer.Tests
{
	[System.AttributeUsage(System.AttributeTargets.Assembly)]
	public class NoOpenDocumentsAttribute : Xunit.Sdk.BeforeAfterTestAttribute
	{
		public override void Before(System.Reflection.MethodInfo methodUnderTest)
		{
			DocumentManager manager = DocumentManager.Get();
			foreach (Document.Document document in manager.queuedDocuments) { manager.RemoveDocument(document); try { document.Dispose(); } catch (System.Exception) { } }
			foreach (Document.Document document in manager.activeDocuments) { manager.RemoveDocument(document); try { document.Dispose(); } catch (System.Exception) { } }
		}
	}
}
