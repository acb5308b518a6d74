// Stand-in for the model-binding package that the registry doesn't serve: binds a value sent as
// JSON text (e.g. a multipart form field) to the parameter's type.
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;

namespace BrunoZell.ModelBinding
{
    public class JsonModelBinder : IModelBinder
    {
        /// <summary>
        /// A missing or empty field leaves the parameter unbound (null). Malformed JSON throws
        /// the serializer's exception, so exception filters can answer it.
        /// </summary>
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            var value = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (value == ValueProviderResult.None || string.IsNullOrEmpty(value.FirstValue))
            {
                return Task.CompletedTask;
            }

            bindingContext.ModelState.SetModelValue(bindingContext.ModelName, value);
            var model = JsonConvert.DeserializeObject(value.FirstValue, bindingContext.ModelType);
            bindingContext.Result = ModelBindingResult.Success(model);
            return Task.CompletedTask;
        }
    }
}
