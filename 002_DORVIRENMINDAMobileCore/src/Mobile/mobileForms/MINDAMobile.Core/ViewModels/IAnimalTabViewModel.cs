/*
 * Contract for an animal tab: a settable list of DataSectionModel sections and a LoadData call.
 */
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public interface IAnimalTabViewModel
    {
        List<DataSectionModel> Data { get; set; }
        void LoadData();
    }
}
