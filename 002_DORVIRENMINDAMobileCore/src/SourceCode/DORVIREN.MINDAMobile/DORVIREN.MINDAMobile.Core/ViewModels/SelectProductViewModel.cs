/*
 * Offers mating products in three titled groups and records the chosen one on the event's data.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class SelectProductViewModel : AnimalEventStepBaseViewModel<MatingEvent>
  {
    private Dictionary<int, Product[]> _optionsList;
    private string[] _headers;

    public SelectProductViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
    {
      // Keys 0 to 2 line up with the indexes of _headers, so each product group is shown under the
      // header at the same position.
      _optionsList = new Dictionary<int, Product[]>
      {
        {
          0,
          new Product[]
          {
            Product.DaughterProven,
            Product.ForwardPack,
            Product.A2A2
          }
        },

        {1, new Product[]
          {
            Product.AlphaNominated,
            Product.AlphaShortGestationLength,
            Product.AlphaSexed,
            Product.AlphaCompactCalving
          }
        },

        {2, new Product[]
          {
            Product.Sexed,
            Product.ShortGestationLength,
            Product.SireProving,
            Product.NonDORVIRENProduct
          }
        }
      };

      _headers = new[]
      {
        "PREMIER SIRES",
        "ALPHA NOMINATED",
        "OTHER"
      };
    }

    public Dictionary<int, Product[]> OptionsList => _optionsList;
    public string[] Headers => _headers;

    /// <summary>
    /// Nullable, so null means no product is on the event data.
    /// </summary>
    public Product? SelectedProduct => Event.Data.Product;

    public bool ShouldReEnterBatchAndBull(Product newProduct)
    {
      // When DoesDataMatchSaved is true, batch and bull need re-entering only if newProduct
      // differs from the current product; otherwise the answer is always true.
      if (Event.DoesDataMatchSaved())
      {
        return (Event.Data.Product != newProduct);
      }
      
      return true;
    }

    public string Title { get { return "Product"; } }

    public void UpdateEvent(Product newProduct)
    {
      // Only the product changes here; batch and bull values stay as they are until re-entered.
      Event.Data.Product = newProduct;
    }
  }
}
