// Stand-in for the EmbedIO web server library: takes a controller method's argument from the query field of the
// parameter's name, converted to the parameter's type (string, numbers in invariant culture, bool, enums by name,
// nullables...). A missing field gives the parameter's default value, or 400 Bad Request when it is required; a
// value that does not convert gives 400 too.
using System;

namespace EmbedIO.WebApi
{
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class QueryFieldAttribute : Attribute
    {
        public QueryFieldAttribute()
        {
        }

        public QueryFieldAttribute(bool isRequired)
        {
            IsRequired = isRequired;
        }

        public bool IsRequired { get; }
    }
}
