/*
 * Gives one dismissal specification a bindable, editable form, plus the option lists its editor
 * needs. Values are copied in from a DismissalSpecification and read back out elsewhere field by
 * field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Citrix;

namespace Torrovio.Citrix.Design.Models
{
    public class DismissalSpecificationModel : BindableBase
    {
        public DismissalSpecificationModel()
        {
        }

        public DismissalSpecificationModel(DismissalSpecification specification)
        {
            // A null source throws rather than producing an empty model; the parameterless
            // constructor serves that purpose.
            if (specification == null)
            {
                throw new ArgumentNullException(nameof(specification));
            }

            // Five fields are copied across, and Keys and TitleCulture are assigned as they stand.
            TitleText = specification.TitleText;
            TitleMatchStyle = specification.TitleMatchStyle;
            IgnoreCase = specification.IgnoreCase;
            Keys = specification.Keys;
            TitleCulture = specification.TitleCulture;
        }

        public string TitleText { get; set; }

        public CultureInfoData TitleCulture { get; set; }
        
        public TextMatchStyle TitleMatchStyle { get; set; }

        public bool IgnoreCase { get; set; }

        public string Keys { get; set; }
        
        public IEnumerable<TextMatchStyle> TextMatchStyles => Enum.GetValues(typeof(TextMatchStyle)).Cast<TextMatchStyle>();
        
        public IEnumerable<CultureInfoData> CultureInfos
        {
            get
            {
                var converter = TypeDescriptor.GetConverter(typeof(CultureInfoData));

                var values = converter.GetStandardValues();

                // The list is rebuilt from the type converter on every read. It is null when the
                // converter reports no standard values, so bindings must tolerate a null source.
                return values?.Cast<CultureInfoData>();
            }
        }
    }
}
