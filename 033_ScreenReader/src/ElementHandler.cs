/// <summary>
/// Delegate taking a typed value and an automation element, returning a SpeechRequest.
/// </summary>
internal delegate SpeechRequest ElementHandler<T>(T value, GarmeVan.UIAutomation.UIAutomationElement element);
