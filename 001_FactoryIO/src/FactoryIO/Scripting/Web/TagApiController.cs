using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using EmbedIO;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using EngineIO;

namespace FactoryIO.Scripting.Web
{
    /// <summary>
    /// The web API's tags: GET /tags lists the driver manager's points, optionally only those whose name matches a
    /// wildcard ('*' and '?', case ignored) and those of one memory type (input or output), each with its name,
    /// address, data type, memory type and current value. The points are read on the main thread.
    /// </summary>
    internal class TagApiController : WebApiController
    {
        private readonly DriverManager _drivers;

        public TagApiController(DriverManager drivers)
        {
            _drivers = drivers;
        }

        [Route(HttpVerbs.Get, "/tags")]
        public async Task<object> GetTags([QueryField] string name, [QueryField] MemoryType? memoryType)
        {
            await UniTask.SwitchToMainThread();
            return _drivers.GetAllPoints()
                .Where(p => memoryType == null || p.MemoryType == memoryType)
                .Where(p => name == null || (p.Name != null && p.Name.EqualsWildcard(name, true)))
                .Select(p => new
                {
                    name = p.Name,
                    address = p.Address,
                    type = p.Type.ToString(),
                    memoryType = p.MemoryType.ToString(),
                    value = ValueOf(p)
                })
                .ToArray();
        }

        private static object ValueOf(PointIO point)
        {
            switch (point)
            {
                case BitIO bit:
                    return bit.Value;
                case FloatIO number:
                    return number.Value;
                case IntIO integer:
                    return integer.Value;
                default:
                    return null;
            }
        }
    }
}
