/*
 * Exposes the scene's run/edit mode, reset, pause and time scale over HTTP through a shared
 * SceneProxy. PUT routes switch to Unity's main thread before changing the scene, while GET routes
 * read the proxy directly on the request thread. The pause and applytimescale routes toggle the
 * current value rather than set a given one.
 */
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using EmbedIO.Routing;
using EmbedIO.WebApi;
using UnityEngine;

namespace FactoryIO.Scripting.Web
{
    internal class SceneApiController : WebApiController
    {
        private SceneProxy _scene;

        public SceneApiController(SceneProxy scene)
        {
            _scene = scene;
        }

        [Route(EmbedIO.HttpVerbs.Get, "/mode")]
        public object GetMode()
        {
            // Any context other than Run is reported as "Edit".
            return new
            {
                mode = _scene.current_context == Contexts.Run ? "Run" : "Edit"
            };
        }

        [Route(EmbedIO.HttpVerbs.Put, "/run")]
        public async Task SetRun()
        {
            await UniTask.SwitchToMainThread();
            _scene.switch_run();
        }

        [Route(EmbedIO.HttpVerbs.Put, "/edit")]
        public async Task SetEdit()
        {
            await UniTask.SwitchToMainThread();
            // An exception from switch_edit is only logged, so the request still completes as a
            // success.
            try
            {
                _scene.switch_edit();
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex);
            }
        }

        [Route(EmbedIO.HttpVerbs.Put, "/reset")]
        public async Task Reset()
        {
            await UniTask.SwitchToMainThread();
            _scene.reset();
        }

        [Route(EmbedIO.HttpVerbs.Get, "/paused")]
        public bool IsPaused()
        {
            return _scene.pause;
        }

        [Route(EmbedIO.HttpVerbs.Put, "/pause")]
        public async Task TogglePause()
        {
            await UniTask.SwitchToMainThread();
            // A toggle, so two PUTs in a row restore the original state.
            _scene.pause = !_scene.pause;
        }

        [Route(EmbedIO.HttpVerbs.Get, "/timescale")]
        public float GetTimescale()
        {
            return _scene.time_scale;
        }

        [Route(EmbedIO.HttpVerbs.Put, "/timescale/{value}")]
        public async Task SetTimescale(float value)
        {
            await UniTask.SwitchToMainThread();
            // The value comes from the route segment, so PUT /api/timescale/2.5 sets 2.5.
            _scene.time_scale = value;
        }

        [Route(EmbedIO.HttpVerbs.Put, "/applytimescale")]
        public async Task ToggleApplyTimescale()
        {
            await UniTask.SwitchToMainThread();
            _scene.apply_time_scale = !_scene.apply_time_scale;
        }
    }
}
