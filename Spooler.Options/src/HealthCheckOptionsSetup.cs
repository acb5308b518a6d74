using Microsoft.Extensions.Configuration;

namespace Spooler.Options;
