using System;
using System.Collections.Generic;
using System.Xml.Serialization;


using UnityEngine;

using JsonFx.Json;


    #region Delegate

    /// <summary>
    /// Callback type for every request and event; a request passes its response, tag and task.
    /// </summary>
    public delegate void GalnovoAction(params object[] data);

    #endregion
