/*
 * Provides the shared base for values found in a PDF document type, tying each value to its parent
 * DocumentType and, through that parent, to the owning PdfConnector. The parent is found by
 * looking up ParentId in the component index service taken from the site. The connector is then
 * read from the parent's own Parent and kept. Annotation support rests on a lazily filled cache:
 * subclasses supply a page and rectangle through GetAnnotationPosition, and the cache keeps the
 * connector's annotations at exactly that spot. Every successful add or delete clears the cache,
 * so the next read queries the connector again, and index-based access is one-based.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    ///     Abstract base type representing PDF specific type values.
    /// </summary>
    [TrayVisibility(false)]
    [Designer("RaltaRix.Pdf.PdfConnector.Design.DocumentTypeValueDesigner, RaltaRix.Pdf.PdfConnector.Design")]
    public abstract class DocumentTypeValue : Component, IDocumentTypeItem
    {
        /* Private Fields */
        private PdfConnector mConnector;
        /// <summary>
        /// Resolved lazily from the site and cleared on dispose. While no site is set it stays
        /// null, the lookup is retried on each access, and Parent yields null.
        /// </summary>
        private IComponentIndexService mComponentIndexService;
        /// <summary>
        /// Cache of the annotations that sit at this value's position. A null value means the cache
        /// must be rebuilt from the connector on the next read. Annotate and both DeleteAnnotation
        /// overloads reset it to null only after the connector reports success.
        /// </summary>
        private List<PdfAnnotation> mAnnotations;

        /* Protected Fields */
        protected bool mIsDisposed;

        /* Private Properties */
        private IComponentIndexService ComponentIndexService => mComponentIndexService = mComponentIndexService ?? Site?.GetService<IComponentIndexService>(false);

        /// <summary>
        /// Builds the cache by asking the connector for every annotation in the document. It keeps
        /// only those on the same page whose left, right, top and bottom each pass
        /// DrawnLine.ComparePointsEQ against the position from GetAnnotationPosition. An annotation
        /// on the same page with the same four edges is kept; one that differs on any edge, or lies
        /// on another page, is left out.
        /// </summary>
        private List<PdfAnnotation> Annotations
        {
            get
            {
                if (mAnnotations == null)
                {
                    Diagnostic.TraceVerbose(TraceCategory.PDF, this, "Refreshing annotations list for document type value.");
                    mAnnotations = new List<PdfAnnotation>();
                    // The whole document's annotations are fetched on each rebuild, so the cache
                    // staying set between calls avoids repeated connector queries.
                    Connector.GetAnnotations(out PdfAnnotation[] annotations);
                    // For subclasses such as FormField, this call can also overwrite the value's
                    // own stored page and bounds.
                    this.GetAnnotationPosition(out int pageOfAnnot, out Position posOfAnnot);
                    foreach (PdfAnnotation annotation in annotations)
                    {
                        if (annotation.PageNumber == pageOfAnnot && DrawnLine.ComparePointsEQ(annotation.Left, posOfAnnot.Left) && DrawnLine.ComparePointsEQ(annotation.Right, posOfAnnot.Right) && DrawnLine.ComparePointsEQ(annotation.Top, posOfAnnot.Top) && DrawnLine.ComparePointsEQ(annotation.Bottom, posOfAnnot.Bottom))
                        {
                            mAnnotations.Add(annotation);
                        }
                    }
                }
                return mAnnotations;
            }
        }

        /* Public Properties */

        /// <summary>
        ///     True if this DTV is detected in the PdfConnector.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDetectedDocumentTypeValue
        {
            // All three conditions must hold: a connector is reachable, Parent resolves to a
            // DocumentType, and the connector is open with that DocumentType as its detected one.
            // Any failure returns false rather than throwing.
            get
            {
                if (Connector == null)
                {
                    return false;
                }
                if (!(Parent is DocumentType parientDocType))
                {
                    return false;
                }
                // An open connector that detected a different document type means this value's
                // type is not the active one.
                if (!Connector.IsOpen || Connector.DetectedDocumentType != parientDocType)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        ///     True if this DTV exists in the current Pdf.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public abstract bool IsCreated
        {
            get;
        }

        /// <summary>
        ///     A warning to display when deleting this Document Type Value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DeleteWarning { get; set; }

        /// <summary>
        ///     True if the DocumentTypeValue has been disposed, otherwise False.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public bool IsDisposed => mIsDisposed;

        /// <summary>
        ///     The parent id of the PDF document.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [HierarchyParent(true)]
        public ComponentIdentity ParentId { get; set; }

        /// <summary>
        ///     Reference to the parent PDF object.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public IComponent Parent => ComponentIndexService?.GetInstance(ParentId);

        /// <summary>
        ///     The PdfConnector that owns the parent document type.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public virtual PdfConnector Connector
        {
            // Once found, the connector is kept in mConnector and not looked up again, so later
            // changes to ParentId do not alter it. After disposal null is returned even though the
            // field still holds the reference.
            get
            {
                if (IsDisposed)
                {
                    return null;
                }
                if (mConnector == null)
                {
                    // Without a resolvable DocumentType parent nothing is cached, so the lookup is
                    // retried on the next access.
                    if (!(Parent is DocumentType parentDocType))
                    {
                        return null;
                    }
                    // A parent whose own Parent is not a PdfConnector leaves mConnector null,
                    // which also causes a retry on the next access.
                    mConnector = parentDocType.Parent as PdfConnector;
                }
                return mConnector;
            }
        }

        /// <summary>
        ///     The name of this value's type.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TypeName => this.GetType().Name;

        /// <summary>
        ///     Page number of the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int PageNumber { get; set; }

        /// <summary>
        ///     Bound on left-side of the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float Left { get; set; }

        /// <summary>
        ///     Bound on right-side of the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float Right { get; set; }

        /// <summary>
        ///     Bound on top of the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        public float Top { get; set; }

        /// <summary>
        ///     Bound on bottom of the value.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public float Bottom { get; set; }

        /// <summary>
        ///     The Friendly name for the field.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual string FriendlyName { get; set; }

        /// <summary>
        ///     Component name accessor.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ComponentName
        {
            // Without a site the getter returns null and the setter discards the value.
            get { return Site?.Name; }
            set
            {
                if (Site != null)
                {
                    Site.Name = value;
                }
            }
        }

        /// <summary>
        ///     The number of annotations for this document type value.
        /// </summary>
        [Description("The number of annotations for this document type value.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int AnnotationCount
        {
            get
            {
                // Reading the count may trigger a full rebuild of the annotation cache from the
                // connector.
                Diagnostic.TraceVerbose(TraceCategory.PDF, this, "Returning count of annotations for document type value.");
                return Annotations.Count;
            }
        }

        /* Internal Properties */

        /// <summary>
        ///     Allows a modification timestamp to be set whenever this value has been modified.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Inob)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal string ModifiedValue { get; set; }

        /* Constructors */
        /// <summary>
        ///     Constructor
        /// </summary>
        protected DocumentTypeValue()
        {
            mIsDisposed = false;
        }

        /* Protected Methods */
        /// <summary>
        ///     Dispose of this value.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the managed path marks the value disposed and drops the service reference; from
            // then on Connector returns null.
            if (disposing)
            {
                mIsDisposed = true;
                mComponentIndexService = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        ///     Returns the position of the annotation that should be created for a document type value.
        /// </summary>
        /// <param name="pageNumber">The page of the annotation.</param>
        /// <param name="position">The position of the annotation.</param>
        protected abstract void GetAnnotationPosition(out int pageNumber, out Position position);

        #region Annotations
        /// <summary>
        ///     Add an annotation to a document type value.
        /// </summary>
        /// <param name="annotationType">The type of annotation.</param>
        /// <param name="annotationText">The annotation's text.</param>
        /// <param name="color">An annotation's color.</param>
        /// <returns>True if the given IDocumentTypeValue is found and an annotation is created, false otherwise.</returns>
        [Description("Add an annotation to a document type value.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public virtual bool Annotate(AnnotationType annotationType, string annotationText, Color color)
        {
            // The position is recomputed on every call instead of being taken from the cache. The
            // float casts match the connector's Annotate parameters.
            this.GetAnnotationPosition(out int pageNumber, out Position position);
            bool result = Connector.Annotate(annotationType, pageNumber, annotationText, (float)position.Left, (float)position.Right, (float)position.Top, (float)position.Bottom, color);
            // On failure the cache is left as it was, since the document did not change.
            if (!result)
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, "PDFConnector failed to add annotation for document type value.");
                return false;
            }

            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Annotation created for document type value.");
            // Clearing the cache makes the new annotation appear in the next AnnotationCount,
            // GetAnnotations or GetAnnotation call.
            mAnnotations = null;
            return true;
        }

        /// <summary>
        ///     Get all found annotations for a document type value.
        /// </summary>
        /// <param name="annotations">All annotations for the given document type value.</param>
        /// <returns>True if annotations identified, false otherwise.</returns>
        [Description("Get all found annotations for a document type value.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public virtual bool GetAnnotations(out PdfAnnotation[] annotations)
        {
            // ToArray gives a new array, so callers cannot alter the cache through it. An empty
            // array paired with a false result means no annotation matches this position.
            annotations = Annotations.ToArray();
            Diagnostic.TraceVerbose(TraceCategory.PDF, this, "Returning annotations list for document type value.");
            return Annotations.Count > 0;
        }

        /// <summary>
        ///     Get an annotation for a document type value.
        /// </summary>
        /// <param name="index">The ordinal index of the annotation.</param>
        /// <param name="annotation">The PdfAnnotation with the given details.</param>
        /// <returns>True if an indexed annotation exists, otherwise False.</returns>
        [Description("Get an annotation for a document type value.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public virtual bool GetAnnotation(int index, out PdfAnnotation annotation)
        {
            // Indexes are one-based. With three annotations, 1 to 3 are valid and index 2 returns
            // the list element at position 1; 0 or 4 return false with a null annotation.
            if (index < 1 || index > Annotations.Count)
            {
                annotation = null;
                Diagnostic.TraceWarning(TraceCategory.PDF, this, $"Attempted to retrieve annotation from document type value's list with an out of bounds index (index: {index}, upper bound: {Annotations.Count}).");
                return false;
            }
            Diagnostic.TraceVerbose(TraceCategory.PDF, this, $"Retrieving an annotation by index for document type value (index: {index}).");
            annotation = Annotations[index - 1];
            return true;
        }

        /// <summary>
        ///     Delete the annotation for a document type value at the given index.
        /// </summary>
        /// <param name="index">The ordinal index of the annotation to delete.</param>
        /// <returns>True if the indexed annotation is deleted, otherwise False.</returns>
        [Description("Delete the annotation for a document type value at the given index.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public virtual bool DeleteAnnotation(int index)
        {
            // Same one-based check as GetAnnotation. Both the bounds check and the lookup read
            // Annotations, so the cache is built before the connector is asked to delete anything.
            if (index < 1 || index > Annotations.Count)
            {
                Diagnostic.TraceWarning(TraceCategory.PDF, this, $"Unable to delete annotation for document type value: Index provided is out of bounds (index: {index}, upper bound: {Annotations.Count}).");
                return false;
            }
            // Index 1 deletes the first cached annotation, Annotations[0].
            if (!Connector.DeleteAnnotation(Annotations[index - 1]))
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, $"Unable to delete annotation by index: PDFConnector failed to delete annotation for document type value (index: {index}).");
                return false;
            }
            Diagnostic.TraceInfo(TraceCategory.PDF, this, $"Annotation deleted by index for document type value (index: {index}).");
            // Resetting the cache also shifts the indexes: after deleting index 1, the former
            // index 2 becomes index 1 on the next read.
            mAnnotations = null;
            return true;
        }

        /// <summary>
        ///     Delete an annotation for a document type value.
        /// </summary>
        /// <param name="annotation">The PdfAnnotation to delete.</param>
        /// <returns>True if the given annotation is deleted, otherwise False.</returns>
        [Description("Delete an annotation for a document type value.")]
        [MemberVisibility(MemberVisibilityLevel.Verb)]
        public virtual bool DeleteAnnotation(PdfAnnotation annotation)
        {
            // Only annotations in this value's cached list can be removed here, so an annotation
            // at another value's position is refused before the connector is called.
            if (!Annotations.Contains(annotation))
            {
                Diagnostic.TraceWarning(TraceCategory.PDF, this, "Unable to delete annotation: Annotation is not in the document type value's list.");
                return false;
            }
            // A connector failure leaves the cache untouched, so the annotation still appears in
            // later reads.
            if (!Connector.DeleteAnnotation(annotation))
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, "Unable to delete annotation: PDFConnector failed to delete annotation for document type value.");
                return false;
            }
            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Annotation deleted for document type value.");
            // The cache is cleared so the deleted annotation drops out of later counts and
            // indexes.
            mAnnotations = null;
            return true;
        }
        #endregion
    }
}
