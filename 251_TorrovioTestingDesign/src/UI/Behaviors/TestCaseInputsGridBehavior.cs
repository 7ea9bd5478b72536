/*
 * Rebuilds a DataGrid's columns from the test data of its items. This happens once the grid is
 * loaded and again on every selection change or source update. Each time, all columns are removed
 * and one text column is added for each input entry of the first TestCase in the view's source
 * collection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Xaml.Behaviors;
using Torrovio.Testing.Design.UI.Converters;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.UI.Behaviors
{
    public class TestCaseInputsGridBehavior : Behavior<DataGrid>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SourceUpdated += OnSourceUpdated;
            AssociatedObject.SelectionChanged += OnSelectionChanged;
            AssociatedObject.Unloaded += OnUnloaded;
            ReArrangeColumns();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.SourceUpdated -= OnSourceUpdated;
            AssociatedObject.SelectionChanged -= OnSelectionChanged;
            AssociatedObject.Unloaded -= OnUnloaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= OnLoaded;
            base.OnDetaching();
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReArrangeColumns();
        }

        private void OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            ReArrangeColumns();
        }

        private void ReArrangeColumns()
        {
            if (AssociatedObject == null)
            {
                return;
            }

            // Columns are cleared before any check. A source that is not a collection view over
            // TestCase objects, or one that is empty, therefore leaves the grid with no columns.
            AssociatedObject.Columns.Clear();

            if (AssociatedObject.ItemsSource is not ICollectionView { SourceCollection: IEnumerable<TestCase> source })
            {
                return;
            }

            var testCase = source.FirstOrDefault();
            if (testCase == null)
            {
                return;
            }

            var index = 0;

            // The index counts every entry, not only inputs, so each binding path points at the
            // entry's real position. For entries [input A, output B, input C], the columns bind to
            // ParamTestDataEntries[0] and ParamTestDataEntries[2]. The first test case decides the
            // columns for all rows.
            foreach (var input in testCase.ParamTestDataEntries)
            {
                if (input.IsIn)
                {
                    // Underscores are doubled because a single underscore in a header is read as
                    // an access-key marker and would not be shown.
                    AssociatedObject.Columns.Add(new DataGridTextColumn
                    {
                        Header = input.AliasName.Replace("_", "__"),
                        Binding = new Binding($"ParamTestDataEntries[{index}]")
                        {
                            Converter = new InputValueToDisplayTextConverter(),
                        },
                        Width = DataGridLength.SizeToHeader,
                    });
                }

                ++index;
            }
        }
    }
}
