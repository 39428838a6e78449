/*
 * Fixes which herd sections, farm sections and other features the app turns on. The section arrays
 * are built once, when the type is initialised, and passed through EnabledFeatures, which drops
 * NotYetReleased entries and keeps order. The public properties hand out those cached arrays.
 * Other features are a fixed list checked by membership.
 */
using System.Linq;
using JetBrains.Annotations;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// Pairs a section with its release status and the sync feature it needs.
    /// </summary>
    [PublicAPI]
    public struct SectionStatus
    {
        public MindaSection Section;
        public FeatureStatus Status;
        public SyncFeature RequiredSync;

        /// <summary>
        /// Sections built without an explicit sync get PreRemoval.
        /// </summary>
        public SectionStatus(MindaSection section, FeatureStatus status, SyncFeature requiredSync = SyncFeature.PreRemoval)
        {
            Section = section;
            Status = status;
            RequiredSync = requiredSync;
        }
    }

    public static class FeatureManager
    {
        /// <summary>
        /// None of these 19 entries is NotYetReleased, so all of them pass the filter.
        /// </summary>
        private static readonly SectionStatus[] _enabledHerdSections = EnabledFeatures(new[]
        {
            new SectionStatus(MindaSection.HoldingPen, FeatureStatus.Live, SyncFeature.HoldingPen),
            new SectionStatus(MindaSection.Groups, FeatureStatus.Live, SyncFeature.Groups),
            new SectionStatus(MindaSection.Checklists, FeatureStatus.Live),
            new SectionStatus(MindaSection.HerdAudit, FeatureStatus.Live),
            new SectionStatus(MindaSection.CalvingSchedule, FeatureStatus.Live),
            new SectionStatus(MindaSection.Calving, FeatureStatus.Live),
            new SectionStatus(MindaSection.Mating, FeatureStatus.Live),
            new SectionStatus(MindaSection.Health, FeatureStatus.Live),
            new SectionStatus(MindaSection.HighScc, FeatureStatus.Live),
            new SectionStatus(MindaSection.PregnancyDiagnosis, FeatureStatus.Live),
            new SectionStatus(MindaSection.Removal, FeatureStatus.Live, SyncFeature.Removal),
            new SectionStatus(MindaSection.NaitMovement, FeatureStatus.Live),
            new SectionStatus(MindaSection.Tag, FeatureStatus.Live),
            new SectionStatus(MindaSection.AssignEid, FeatureStatus.Live),
            new SectionStatus(MindaSection.Heat, FeatureStatus.Live),
            new SectionStatus(MindaSection.BodyConditionScore, FeatureStatus.Live),
            new SectionStatus(MindaSection.Liveweight, FeatureStatus.Live),
            new SectionStatus(MindaSection.DryOff, FeatureStatus.Live),
            new SectionStatus(MindaSection.NaitOnly, FeatureStatus.Nait)
        });

        private static readonly SectionStatus[] _enabledFarmSections = EnabledFeatures(new[]
        {
            new SectionStatus(MindaSection.Pasture, FeatureStatus.Live)
        });

        /// <summary>
        /// The same array instance is returned each time, so a caller writing an element changes it
        /// for all later callers.
        /// </summary>
        public static SectionStatus[] EnabledHerdSections => _enabledHerdSections;

        public static SectionStatus[] EnabledFarmSections => _enabledFarmSections;

        /// <summary>
        /// A new array is built on each access.
        /// </summary>
        private static OtherFeature[] EnabledOtherFeatures => new[]
        {
            OtherFeature.EditUnsentEvents,
            OtherFeature.DatabaseLogging
        };

        public static bool IsOtherFeatureEnabled(OtherFeature feature)
        {
            return EnabledOtherFeatures.Contains(feature);
        }

        /// <summary>
        /// A NotYetReleased entry stays declared but never reaches the public arrays.
        /// </summary>
        private static SectionStatus[] EnabledFeatures(SectionStatus[] features)
        {
            return features.Where(f => f.Status != FeatureStatus.NotYetReleased).ToArray();
        }
    }
}
