/*
 * Exposes two POST routes that each queue a place-at-position command, with identity rotation, on
 * the shared edit context's command holder. Both first resume on the Unity main thread. They
 * differ only in how the position arrives: three float query fields, or one comma-separated
 * string.
 */
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using UnityEngine;

namespace FactoryIO.Scripting.Web
{
    internal class PartApiController : WebApiController
    {
        private readonly EditContext _editContext;

        public PartApiController(EditContext editContext)
        {
            _editContext = editContext;
        }

        [Route(EmbedIO.HttpVerbs.Post, "/parts/place")]
        public async Task PlacePart([QueryField(true)] string prefab, [QueryField] float x = 34, [QueryField] float y = 1, [QueryField] float z = 17)
        {
            await UniTask.SwitchToMainThread();
            _editContext.CommandHolder.AddCommand(new PlaceAtPosCommand(_editContext, prefab, new Vector3(x, y, z), Quaternion.identity));
        }

        [Route(EmbedIO.HttpVerbs.Post, "/parts/place2")]
        public async Task PlacePart2([QueryField(true)] string prefab, [QueryField] string position) {
            await UniTask.SwitchToMainThread();
            var pos = Vector3.zero;
            if (position == null) {
                // With no position field, the same default as PlacePart's parameters is used.
                pos = new Vector3(34, 1, 17);
            }
            else
            {
                // Fields beyond the third are ignored, and any that fail to parse stay 0. For
                // example, "1.5,,3" gives (1.5, 0, 3).
                var split = position.Split(',');
                for (var i = 0; i < Math.Min(3, split.Length); i++)
                {
                    if (float.TryParse(split[i], out var v))
                    {
                        pos[i] = v;
                    }
                }
            }
            _editContext.CommandHolder.AddCommand(new PlaceAtPosCommand(_editContext, prefab, pos, Quaternion.identity));
        }
    }
}
