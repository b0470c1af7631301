// Namespaces the scene's files import and that hold nothing the project uses yet.
namespace Explorer.Renderer { }
namespace Explorer.ResourceLoader { }
