/*
 * Carries a single error code as a 16-bit signed short.
 */
using UnityEngine;
using UnityEngine.Events;

public class ErrorCodeData {
    /// <summary>
    /// Holds values from -32768 to 32767.
    /// </summary>
    public short code;
}
