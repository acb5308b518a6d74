using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace SpoolerUpdater.Configuration
{
  /// <summary>
  /// The machine registry and the Windows Installer product list. Registered on every OS, so only
  /// the calls, never the constructor, touch Windows APIs.
  /// </summary>
  public class RegistryWrapper : IRegistryWrapper
  {
    private const int errorSuccess = 0;

    public object GetValue(string keyName, string valueName, string defaultValue) =>
      Registry.GetValue(keyName, valueName, defaultValue);

    public void SetValue(string keyName, string valueName, string defaultValue) =>
      Registry.SetValue(keyName, valueName, defaultValue);

    /// <summary>
    /// The first installed product that shares the upgrade code, or null if there is none.
    /// </summary>
    public Guid? GetProductCode(Guid upgradeCode)
    {
      var productCode = new StringBuilder(39);
      if (MsiEnumRelatedProducts(upgradeCode.ToString("B"), 0, 0, productCode) != errorSuccess)
      {
        return null;
      }

      return Guid.TryParse(productCode.ToString(), out var result) ? result : null;
    }

    [DllImport("msi.dll", EntryPoint = "MsiEnumRelatedProductsW", CharSet = CharSet.Unicode)]
    private static extern int MsiEnumRelatedProducts(string upgradeCode, int reserved, int productIndex, StringBuilder productBuffer);
  }
}
