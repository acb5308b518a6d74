using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelsaRio.Api.JobService;
using WelsaRio.Api.JobService.Models;
using Xunit;

namespace Spooler.Tests.JobService;

public class JobServiceClientTests
{
    [Fact]
    public void ExtendedPolymorphicConverter_falls_back_to_the_default_type_without_a_kind()
    {
        var settings = new JsonSerializerSettings { Converters = { new ExtendedPolymorphicConverter<BaseJobProperties, JobProperties>("kind") } };

        var plain = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"copies\":3}}", settings);
        var printed3D = JsonConvert.DeserializeObject<JobTicket>("{\"properties\":{\"kind\":\"JobProperties3D\",\"printDurationInMins\":7}}", settings);
        var written = JObject.Parse(JsonConvert.SerializeObject(plain, settings));

        Assert.Equal(3, Assert.IsType<JobProperties>(plain.Properties).Copies);
        Assert.Equal(7, Assert.IsType<JobProperties3D>(printed3D.Properties).PrintDurationInMins);
        Assert.Equal("JobProperties", (string)written["properties"]["kind"]);
    }
}
