/*
 * Static lookup table of per-sample settings, keyed by sample name, where each entry maps
 * "TitleId", "SCID" and "Capabilities" to values typed only as object. Callers must cast what they
 * read: the first two are strings and "Capabilities" is a string array, which is empty for every
 * sample here.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Has no instance members; all access goes through the static Data field.
/// </summary>
public class SampleSettings {
    /// <summary>
    /// Built once by a static initializer; outer and inner dictionaries use the default
    /// case-sensitive comparer, so lookups need the exact lowercase name, and an unknown name
    /// throws KeyNotFoundException from the indexer.
    /// </summary>
    public static Dictionary<string, Dictionary<string, object>> Data = new Dictionary<string, Dictionary<string, object>> {
        {
            "users",
            new Dictionary<string, object> {
                {
                    "TitleId",
                    "YOUR_TITLE_ID"
                },
                {
                    "SCID",
                    "YOUR_SERVICE_CONFIG_ID"
                },
                {
                    "Capabilities",
                    new string[0]
                }
            }
        },
        {
            "getgamerpictureasync",
            new Dictionary<string, object> {
                {
                    "TitleId",
                    "YOUR_TITLE_ID"
                },
                {
                    "SCID",
                    "YOUR_SERVICE_CONFIG_ID"
                },
                {
                    "Capabilities",
                    new string[0]
                }
            }
        },
        {
            "oncontrollerpairingchanged",
            new Dictionary<string, object> {
                {
                    "TitleId",
                    "YOUR_TITLE_ID"
                },
                {
                    "SCID",
                    "YOUR_SERVICE_CONFIG_ID"
                },
                {
                    "Capabilities",
                    new string[0]
                }
            }
        },
        {
            "reputationservice",
            new Dictionary<string, object> {
                {
                    "TitleId",
                    "YOUR_TITLE_ID"
                },
                {
                    "SCID",
                    "YOUR_SERVICE_CONFIG_ID"
                },
                {
                    "Capabilities",
                    new string[0]
                }
            }
        }
    };
}
