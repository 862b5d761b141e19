/*
 * Chains several locators and answers FindService with the first non-null result, in the order the
 * locators were added, so earlier locators shadow later ones for the same type.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Components {
  /******************************************************************************/
  public class k_NestedServiceLocator : IServiceLocator {
    private List<IServiceLocator>                   mk_ServiceLocators;

    public k_NestedServiceLocator() {
      this.mk_ServiceLocators = new List<IServiceLocator>();
    }

    public k_NestedServiceLocator(IServiceLocator lk_ServiceLocator) {
      this.mk_ServiceLocators = new List<IServiceLocator>();
      this.mk_ServiceLocators.Add(lk_ServiceLocator);
    }

    /// <summary>
    /// Copies the sequence, so later changes to the source are not seen.
    /// </summary>
    public k_NestedServiceLocator(IEnumerable<IServiceLocator> lk_ServiceLocators) {
      this.mk_ServiceLocators = new List<IServiceLocator>(lk_ServiceLocators);
    }

    public void AddServiceLocator(IServiceLocator lk_ServiceLocator) {
      this.mk_ServiceLocators.Add(lk_ServiceLocator);
    }

    /// <summary>
    /// Removes only the first occurrence.
    /// </summary>
    public bool RemoveServiceLocator(IServiceLocator lk_ServiceLocator) {
      return this.mk_ServiceLocators.Remove(lk_ServiceLocator);
    }

    public object FindService(Type ak_Type) {
      foreach (var lk_ServiceLocator in this.mk_ServiceLocators) {
        var lk_Service = lk_ServiceLocator.FindService(ak_Type);
        if (lk_Service != null)
          return lk_Service;
      }
      // Null when no locator knows the type or the list is empty.
      return null;
    }

  }  // class k_NestedServiceLocator
}
