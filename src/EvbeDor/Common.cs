using System;
using System.Collections.Generic;
using System.Xml.Serialization;


using UnityEngine;

using JsonFx.Json;
using JsonFx.IO;
using JsonFx.Serialization;


namespace EvbeDor
{
    #region Delegate

    /// <summary>
    /// Callback type for every request; it receives the response as a dictionary.
    /// </summary>
    public delegate void GalnovoAction(Dictionary<string, object> response);

    #endregion
}
