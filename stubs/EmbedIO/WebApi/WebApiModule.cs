// Stand-in for the EmbedIO web server library: the Web API module. It answers the requests under its base route whose
// method and path match a [Route] of a registered controller: it makes a controller, fills the method's arguments
// (route "{name}" segments, [QueryField]s, other IRequestDataAttribute parameters), calls it and sends what it returns
// (a value, or the result of a Task<T>) as JSON; a void method or a Task answers 200 with no body.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EmbedIO.Routing;

namespace EmbedIO.WebApi
{
    public class WebApiModule : WebModuleBase
    {
        readonly List<Endpoint> _endpoints = new List<Endpoint>();

        public WebApiModule(string baseRoute)
            : base(baseRoute)
        {
        }

        /// <summary>Registers the routes of <typeparamref name="TController"/>; <paramref name="factory"/> makes one for each request.</summary>
        public WebApiModule WithController<TController>(Func<TController> factory)
            where TController : WebApiController
        {
            if (factory == null) throw new ArgumentNullException(nameof(factory));

            foreach (MethodInfo method in typeof(TController).GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (RouteAttribute route in method.GetCustomAttributes<RouteAttribute>())
                {
                    string[] segments = Split(route.Route);
                    _endpoints.Add(new Endpoint
                    {
                        Verb = route.Verb,
                        Segments = segments,
                        Method = method,
                        ControllerType = typeof(TController),
                        Factory = () => factory()
                    });
                }
            }
            return this;
        }

        static string[] Split(string path)
        {
            return (path ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal override async Task<bool> HandleAsync(ListenerHttpContext context)
        {
            string relative = Relative(context.Path);
            if (relative == null) return false;

            string[] path = Split(relative).Select(Uri.UnescapeDataString).ToArray();
            foreach (Endpoint endpoint in _endpoints)
            {
                if (endpoint.Verb != HttpVerbs.Any && endpoint.Verb != context.HttpVerb) continue;

                Dictionary<string, string> routeValues = Match(endpoint.Segments, path);
                if (routeValues == null) continue;

                await InvokeAsync(endpoint, context, routeValues).ConfigureAwait(false);
                return true;
            }
            return false;
        }

        static Dictionary<string, string> Match(string[] template, string[] path)
        {
            if (template.Length != path.Length) return null;

            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < template.Length; i++)
            {
                string segment = template[i];
                if (segment.Length > 2 && segment[0] == '{' && segment[segment.Length - 1] == '}')
                    values[segment.Substring(1, segment.Length - 2)] = path[i];
                else if (!segment.Equals(path[i], StringComparison.Ordinal))
                    return null;
            }
            return values;
        }

        static async Task InvokeAsync(Endpoint endpoint, ListenerHttpContext context, Dictionary<string, string> routeValues)
        {
            WebApiController controller = endpoint.Factory();
            controller.HttpContext = context;

            ParameterInfo[] parameters = endpoint.Method.GetParameters();
            var arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                arguments[i] = await BindAsync(parameters[i], controller, endpoint.ControllerType, context, routeValues).ConfigureAwait(false);

            object result;
            try
            {
                result = endpoint.Method.Invoke(controller, arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }

            Type returnType = endpoint.Method.ReturnType;
            if (result is Task task)
            {
                await task.ConfigureAwait(false);
                if (!returnType.IsGenericType) return;
                result = returnType.GetProperty("Result").GetValue(task);
            }
            else if (returnType == typeof(void))
            {
                return;
            }

            await context.SendDataAsync(result).ConfigureAwait(false);
        }

        static async Task<object> BindAsync(ParameterInfo parameter, WebApiController controller, Type controllerType,
            ListenerHttpContext context, Dictionary<string, string> routeValues)
        {
            QueryFieldAttribute queryField = parameter.GetCustomAttribute<QueryFieldAttribute>();
            if (queryField != null)
            {
                string text = context.QueryString[parameter.Name];
                if (text == null)
                {
                    if (queryField.IsRequired) throw HttpException.BadRequest("Missing query field '" + parameter.Name + "'.");
                    return DefaultOf(parameter);
                }
                return Convert(text, parameter);
            }

            foreach (object attribute in parameter.GetCustomAttributes(true))
            {
                Type data = attribute.GetType().GetInterfaces().FirstOrDefault(t =>
                    t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IRequestDataAttribute<>)
                    && t.GetGenericArguments()[0].IsAssignableFrom(controllerType));
                if (data == null) continue;

                MethodInfo get = data.GetMethod("GetRequestDataAsync");
                Task<object> value;
                try
                {
                    value = (Task<object>)get.Invoke(attribute, new object[] { controller, parameter.ParameterType, parameter.Name });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
                return await value.ConfigureAwait(false);
            }

            if (routeValues.TryGetValue(parameter.Name, out string routeValue))
                return Convert(routeValue, parameter);

            return DefaultOf(parameter);
        }

        static object DefaultOf(ParameterInfo parameter)
        {
            if (parameter.HasDefaultValue && parameter.DefaultValue != DBNull.Value)
                return parameter.DefaultValue;
            return parameter.ParameterType.IsValueType ? Activator.CreateInstance(parameter.ParameterType) : null;
        }

        static object Convert(string text, ParameterInfo parameter)
        {
            Type type = Nullable.GetUnderlyingType(parameter.ParameterType) ?? parameter.ParameterType;
            try
            {
                if (type == typeof(string)) return text;
                if (type.IsEnum)
                {
                    object value = Enum.Parse(type, text, true);
                    if (!Enum.IsDefined(type, value)) throw new FormatException();
                    return value;
                }
                if (type == typeof(bool))
                {
                    if (text == "1") return true;
                    if (text == "0") return false;
                    return bool.Parse(text);
                }
                if (type == typeof(Guid)) return Guid.Parse(text);
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException)
            {
                throw HttpException.BadRequest("'" + text + "' is not a valid value for '" + parameter.Name + "'.");
            }
        }

        sealed class Endpoint
        {
            public HttpVerbs Verb;
            public string[] Segments;
            public MethodInfo Method;
            public Type ControllerType;
            public Func<WebApiController> Factory;
        }
    }
}
