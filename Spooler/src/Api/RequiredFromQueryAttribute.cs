/*
 * Lets an action match only when a named query-string key is present. The attribute binds its
 * parameter from the query string. As a parameter convention, it also adds a constraint to the
 * action's last selector that rejects requests without that key.
 */
using System;
using System.Linq;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Routing;

namespace Spooler.Api {
    public sealed class RequiredFromQueryActionConstraint : IActionConstraint {
        private readonly string parameter;

        public RequiredFromQueryActionConstraint(string parameter) {
            this.parameter = parameter;
        }

        public bool Accept(ActionConstraintContext context) {
            var requestContext = context.RouteContext;
            // Only presence matters, so a key with an empty value still matches.
            return requestContext.HttpContext.Request.Query.ContainsKey(parameter);
        }

        public int Order => 999;
    }

    public class RequiredFromQueryAttribute : FromQueryAttribute, IParameterModelConvention {
        public void Apply(ParameterModel parameter) {
            if (parameter.Action.Selectors.Any()) {
                // A binder name set on the attribute takes precedence over the parameter's own
                // name.
                parameter.Action.Selectors.Last().ActionConstraints.Add(new RequiredFromQueryActionConstraint(parameter.BindingInfo?.BinderModelName ?? parameter.ParameterName));
            }
        }
    }
}
