/*
 * Takes a JSON request string and returns the JSON response string.
 */
namespace GarmeVan.Content {
    internal interface IJsonRpc<T> {
        string Invoke(string json);
    }
}
