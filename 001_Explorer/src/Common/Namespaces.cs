// Namespaces the project's files import and that hold nothing the project uses yet.
namespace Common.DDS { }
namespace Common.IO { }
namespace Common.Maths { }
namespace Common.Serialization { }
namespace Common.UI { }
namespace Common.WeakReferences { }
