/*
 * Enumerates HP printers through the diagnostic library and gathers device data for posting. For
 * one device, AddDeviceData fetches four device XML documents and stores each one, plus its SHA1
 * hex digest, in WebgenDataManager._ledmDict. ParseProductInfo pulls model name, product number
 * and firmware revision from the product configuration into the same dictionary. Because that
 * dictionary uses Add, it must be cleared between devices, or duplicate keys throw and the
 * remaining entries are skipped.
 */
using HPDiagnosticCoreLib;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace PSDrTelemetryWatch
{
    public static class HPDeviceEnumerator
    {
        /// <summary>
        /// Holds the last enumeration result. If StartEnumeration throws, the previous value (null
        /// on the first call) is returned unchanged.
        /// </summary>
        public static DeviceCollection DeviceCollection { get; set; }
        /// <summary>
        /// Created on the first AddDeviceData call and reused for every later device.
        /// </summary>
        private static IHardwareDiagnosticCore _hardwareDiagnose;
        public static DeviceCollection EnumerateHpPrinters()
        {
            var deviceEnumerator = new HPDeviceEnumeratorClass();

            try
            {
                DeviceCollection = deviceEnumerator.StartEnumeration();
            }
            catch (Exception ex)
            {
                // The failure is only written to the console and is not rethrown.
                Console.Write(ex.Message);
            }
            return DeviceCollection;
        }
        public static void AddDeviceData(IDevice device)
        {
            string ledmContent = string.Empty;
            if (_hardwareDiagnose == null)
            {
                _hardwareDiagnose = new CoHardwareDiagnosticCoreClass();
            }
            try
            {
                _hardwareDiagnose.GetAdvancedPrinterData(device, AdvInfoActionType.ADV_INFO_QUERY_DEVICE_V4);
                // ledmContent is reused for all four documents. The product configuration is
                // parsed before it is stored, so the parsed fields enter the dictionary ahead of
                // the raw XML.
                _hardwareDiagnose.GetDeviceXml(Constants.ProdConfigXmlPath, device, out ledmContent);
                ParseProductInfo(ledmContent);
                // Dictionary.Add throws on an existing key. The catch below then silently stops,
                // and the later documents for this device are not added.
                WebgenDataManager._ledmDict.Add("dev_ledm_productconfigdyn", ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_productconfigdyn_sha1", SHA1Encryption(ledmContent));
                _hardwareDiagnose.GetDeviceXml(Constants.ProdUsageXmlPath, device, out ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_productusagedyn", ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_productusagedyn_sha1", SHA1Encryption(ledmContent));
                _hardwareDiagnose.GetDeviceXml(Constants.ConsumableConfigXmlPath, device, out ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_consumableconfigdyn", ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_consumableconfigdyn_sha1", SHA1Encryption(ledmContent));
                _hardwareDiagnose.GetDeviceXml(Constants.ProdLogXmlPath, device, out ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_productlogsdyn", ledmContent);
                WebgenDataManager._ledmDict.Add("dev_ledm_productlogsdyn_sha1", SHA1Encryption(ledmContent));
            }
            catch (Exception)
            {
            }
        }
        private static void ParseProductInfo(string productConfigDyn)
        {
            try
            {
                // The placeholder stays "unknown" when neither namespace variant yields a value.
                string productInfo = "unknown"; // to avoid validation errors
                XmlDocument tmpDoc = new XmlDocument();
                // Empty or malformed XML throws here. That exception is caught, so none of the
                // schema, model, number or revision entries are added.
                tmpDoc.LoadXml(productConfigDyn);
                // Schema and dev_biid are added before any lookup, so they appear even when every
                // field later falls back to "unknown".
                WebgenDataManager._ledmDict.Add("schema", "dev_detail_ledm/1.1.0");
                WebgenDataManager._ledmDict.Add("dev_biid", "unknown");
                XmlNamespaceManager xmlNamespace = new XmlNamespaceManager(tmpDoc.NameTable);
                xmlNamespace.AddNamespace("dd", "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/");
                xmlNamespace.AddNamespace("prdcfgdyn2", "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16");
                xmlNamespace.AddNamespace("prdcfgdyn", "http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05");
                if (tmpDoc.HasChildNodes)
                {
                    // First tries a root element in the 2009 namespace. If the node is missing or
                    // its text is empty, it retries with the 2007-namespace root. For a 2007-style
                    // document the first query returns null and the second supplies the model
                    // name.
                    var prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:MakeAndModelBase", xmlNamespace);
                    if (prodInfoNode != null)
                    {
                        productInfo = prodInfoNode.InnerText;
                    }
                    if (prodInfoNode == null || string.IsNullOrEmpty(productInfo))
                    {
                        prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:MakeAndModelBase", xmlNamespace);
                        if (prodInfoNode != null)
                        {
                            productInfo = prodInfoNode.InnerText;
                        }
                    }
                    WebgenDataManager._ledmDict.Add("dev_modelname", productInfo);

                    // The value is reset so a value found for the previous field cannot carry over
                    // into this one.
                    productInfo = "unknown";
                    prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:ProductNumber", xmlNamespace);
                    if (prodInfoNode != null)
                    {
                        productInfo = prodInfoNode.InnerText;
                    }
                    if (prodInfoNode == null || string.IsNullOrEmpty(productInfo))
                    {
                        prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:ProductNumber", xmlNamespace);
                        if (prodInfoNode != null)
                        {
                            productInfo = prodInfoNode.InnerText;
                        }
                    }
                    WebgenDataManager._ledmDict.Add("dev_productnumber", productInfo);
                    productInfo = "unknown";
                    // The firmware revision sits one level deeper, under Version, with the same
                    // two-namespace fallback.
                    prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:Version/dd:Revision", xmlNamespace);
                    if (prodInfoNode != null)
                    {
                        productInfo = prodInfoNode.InnerText;
                    }
                    if (prodInfoNode == null || string.IsNullOrEmpty(productInfo))
                    {
                        prodInfoNode = tmpDoc.SelectSingleNode("/prdcfgdyn:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:Version/dd:Revision", xmlNamespace);
                        if (prodInfoNode != null)
                        {
                            productInfo = prodInfoNode.InnerText;
                        }
                    }
                    WebgenDataManager._ledmDict.Add("dev_fwrev", productInfo);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the uppercase hex SHA1 of the UTF-8 bytes. Its 20 bytes give a 40-character
        /// string. Null or empty input, or any exception, returns "Unknown".
        /// </summary>
        public static string SHA1Encryption(string XMLcontent)
        {
            string hash = Constants.UNKNOWN_STRING;
            try
            {
                if (!string.IsNullOrEmpty(XMLcontent))
                {
                    using (SHA1Managed sha1 = new SHA1Managed())
                    {
                        var XMLHashObtained = sha1.ComputeHash(Encoding.UTF8.GetBytes(XMLcontent));
                        var sb = new StringBuilder(XMLHashObtained.Length * 2);
                        foreach (byte internalByte in XMLHashObtained)
                        {
                            // "X2" pads each byte to two uppercase digits, so 0x0A becomes "0A"
                            // and the output length stays fixed.
                            sb.Append(internalByte.ToString("X2"));
                        }
                        hash = sb.ToString();
                    }
                }
            }
            catch (Exception) { }
            return hash;
        }
    }
}
