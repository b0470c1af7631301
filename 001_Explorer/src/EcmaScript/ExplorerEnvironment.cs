namespace EcmaScript
{
	/// <summary>
	/// The global scope of every document's scripts. Each document's scope has this one as its
	/// parent, so names a document does not hold are looked up here.
	/// </summary>
	public class ExplorerEnvironment
	{
		private static ExplorerEnvironment instance = null;

		private IdentifierEnvironment _identifierEnvironment;
		public IdentifierEnvironment identifierEnvironment
		{
			get { return _identifierEnvironment; }
		}

		private ExplorerEnvironment()
		{
			_identifierEnvironment = new IdentifierEnvironment("explorer");
		}

		public static ExplorerEnvironment Get()
		{
			if (instance == null)
			{
				instance = new ExplorerEnvironment();
			}
			return instance;
		}

		/// <summary>
		/// Makes a singleton reachable by every script under its lower-camel class name
		/// (InterfaceManager.Get() as "interfaceManager").
		/// </summary>
		public void AddSingleton(object singleton)
		{
			string name = singleton.GetType().Name;
			_identifierEnvironment.PutIdentifier(char.ToLowerInvariant(name[0]) + name.Substring(1), singleton);
		}
	}
}
