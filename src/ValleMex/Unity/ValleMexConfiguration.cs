/*
 * Holds the library's startup settings as a Unity asset created from the "King/ValleMex
 * Configuration" menu. ToInitParameterList turns the fields into keyed InitParameters in a fixed
 * order. The whitelist install id is added only when it is set, and CdnUrl and
 * ServiceModuleServerUrl are not added at all.
 */
namespace ValleMex.Unity
{
    using UnityEngine;
    using System.Collections.Generic;

    [CreateAssetMenu(menuName = "King/ValleMex Configuration")]
    public class ValleMexConfiguration : ScriptableObject
    {
        /// <summary>
        /// Empty strings in these fields are still passed to ToInitParameterList's output
        /// unchanged.
        /// </summary>
        public string ServerUrl = string.Empty;
        public string KingAppId = string.Empty;
        public string FacebookAppId = string.Empty;
        public string ClientVersion = string.Empty;
        public string RatkoServerUrl = string.Empty;
        public string ServiceModuleServerUrl = string.Empty;
        public string ServiceModuleWhiteListInstallId = string.Empty;
        /// <summary>
        /// Defaults to "VOID", unlike the other fields, which default to empty.
        /// </summary>
        public string ServiceModuleBuildVariation = "VOID";
        public string ProfilePictureSizeHints = string.Empty;
        public string AppStoreProducts = string.Empty;
        public string GooglePlayPublicKey = string.Empty;
        public string AbTestNames = string.Empty;
        public string CdnUrl = string.Empty;

        public List<InitParameter> ToInitParameterList()
        {
            var parameters = new List<InitParameter>();

            parameters.Add(new InitParameter { Key = ConfigKey.ServerUrl, Value = this.ServerUrl });
            parameters.Add(new InitParameter { Key = ConfigKey.KingAppId, Value = this.KingAppId });
            parameters.Add(new InitParameter { Key = ConfigKey.FacebookAppId, Value = this.FacebookAppId });
            parameters.Add(new InitParameter { Key = ConfigKey.ClientVersion, Value = this.ClientVersion });
            parameters.Add(new InitParameter { Key = ConfigKey.RatkoServerUrl, Value = this.RatkoServerUrl });
            parameters.Add(new InitParameter { Key = ConfigKey.ServiceBuildVariation, Value = this.ServiceModuleBuildVariation });

            // A null or empty whitelist id is omitted, so the list holds 10 entries without it and
            // 11 with it.
            if (!string.IsNullOrEmpty(ServiceModuleWhiteListInstallId))
            {
                parameters.Add(new InitParameter { Key = ConfigKey.ServiceWhitelistInstallid, Value = this.ServiceModuleWhiteListInstallId });
            }

            parameters.Add(new InitParameter { Key = ConfigKey.ProfilePictureSizeHints, Value = this.ProfilePictureSizeHints });
            parameters.Add(new InitParameter { Key = ConfigKey.AppStoreProducts, Value = this.AppStoreProducts });
            parameters.Add(new InitParameter { Key = ConfigKey.GooglePlayPublicKey, Value = this.GooglePlayPublicKey });
            parameters.Add(new InitParameter { Key = ConfigKey.AbTestNames, Value = this.AbTestNames });

            return parameters;
        }

    }

}
