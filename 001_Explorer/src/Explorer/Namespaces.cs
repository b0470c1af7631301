// Namespaces the viewer's files import and that hold nothing the project uses yet. Document.cs
// imports Explorer.Downloads; the download classes it uses live in the global namespace.
namespace Explorer.Downloads { }
namespace Explorer.Renderer { }
namespace Explorer.ResourceLoader { }
