/*
 * Registry access: reading and writing named values under a key, and looking up a product code by
 * upgrade code.
 */
using System;

namespace SpoolerUpdater.Configuration
{
  public interface IRegistryWrapper
  {
    object GetValue(string keyName, string valueName, string defaultValue);
    void SetValue(string keyName, string valueName, string defaultValue);
    Guid? GetProductCode(Guid upgradeCode);
  }
}
