/*
 * Contract for listing the child windows of a given IWindow as a List.
 */
using System.Collections.Generic;

namespace GarmeVan.Modules.Contracts.Windows;

public interface IChildWindowEnumerator
{
    List<IWindow> EnumerateChildren(IWindow window);
}
