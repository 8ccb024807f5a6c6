/*
 * Lists four categories of notification: success, error, warning and info.
 */
using UnityEngine;

public enum NotificationType {
    Success,
    Error,
    Warning,
    Info
}
