using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>Animals under a withholding period: the animal, when the period ends and a button to look the animal up.</summary>
    public abstract class WithholdingAdapter<T>
        : GenericGroupedListAdapter<GenericSectionModel<T>, T, TextRowViewHolder<T>> where T : WithholdingAnimalModel
    {
        protected WithholdingAdapter(Activity context, List<GenericSectionModel<T>> sections)
            : base(context, sections, null)
        {
        }

        public Action<GenericListModel<T>> LookupAction { get; set; }

        /// <summary>When the animal's withholding ends, as the row shows it.</summary>
        protected virtual string WithholdingEnd(T animal) => $"Until {animal.WithholdingTime.ToLocalTime().GetDateTheWayEliLikesIt()}";

        protected override GenericListItemViewHolder<T> CreateItemViewHolder()
        {
            var row = new TextRowViewHolder<T>(_context.LayoutInflater.Inflate(Resource.Layout.text_row, null));
            row.Action.Text = "Lookup";
            row.Action.Visibility = ViewStates.Visible;
            row.Action.Click += (s, e) => LookupAction?.Invoke(row.RowModel);
            return row;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            base.OnBindViewHolder(holder, position);

            if (holder is TextRowViewHolder<T> row)
            {
                var animal = row.RowModel.Item;
                row.Bind($"{animal.PrimaryIdentifier} {animal.SecondaryIdentifier}".Trim(), WithholdingEnd(animal));
            }
        }
    }

    public class MilkWithholdingAdapter : WithholdingAdapter<MilkWithholdingAnimalModel>
    {
        public MilkWithholdingAdapter(Activity context, List<GenericSectionModel<MilkWithholdingAnimalModel>> sections)
            : base(context, sections)
        {
        }

        /// <summary>Milk goes back to the vat at a milking (AM or PM); a dry cow's milk withholding carries on past drying off.</summary>
        protected override string WithholdingEnd(MilkWithholdingAnimalModel animal) =>
            $"{base.WithholdingEnd(animal)} {(animal.IsPM ? "PM" : "AM")}{(animal.IsDry ? " (dry)" : string.Empty)}";
    }

    public class MeatWithholdingAdapter : WithholdingAdapter<MeatWithholdingAnimalModel>
    {
        public MeatWithholdingAdapter(Activity context, List<GenericSectionModel<MeatWithholdingAnimalModel>> sections)
            : base(context, sections)
        {
        }
    }
}
