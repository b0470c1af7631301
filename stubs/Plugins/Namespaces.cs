// Stand-in for plugins the project's files import but whose types they do not use: the Norralin
// fluid and networking libraries and the JsonFx serializer.
namespace Norralin.Fluid { }
namespace Norralin.Networking { }
namespace JsonFx.Json { }
namespace JsonFx.Serialization { }
namespace JsonFx.Serialization.Resolvers { }
