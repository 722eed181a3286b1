/*
 * A parameter attribute for Web API controllers. It reads the whole request body as text and
 * deserializes it with Swan's Json into the parameter's declared type.
 */
using System;
using EmbedIO;
using EmbedIO.WebApi;
using System.Threading.Tasks;
using Swan.Formatters;

namespace FactoryIO.Scripting.Web
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonDataAttribute : Attribute, IRequestDataAttribute<WebApiController>
    {
        public async Task<object> GetRequestDataAsync(WebApiController controller, Type type, string parameterName)
        {
            string data;
            using (var reader = controller.HttpContext.OpenRequestText())
                data = await reader.ReadToEndAsync().ConfigureAwait(false);

            try
            {
                return Json.Deserialize(data, type);
            }
            catch (FormatException)
            {
                // A body that fails to parse becomes an HTTP 400 naming the expected type instead
                // of an unhandled error.
                throw HttpException.BadRequest("Expected request body to be deserializable to " + type.FullName + ".");
            }
        }
    }
}
