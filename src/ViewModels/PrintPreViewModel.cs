using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.Utilities.v11;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Turns each function's flow document into fixed pages one at a time and joins them into a
    /// single fixed document for the preview.
    /// </summary>
    public class PrintPreViewModel : ViewModelBase
    {
        /// <summary>
        /// The printable area is read from a fresh print dialog here, but the page size used for
        /// layout comes from the preferences in the loaded handler.
        /// </summary>
        public PrintPreViewModel(TaskPrintConstruct printJob)
        {
            PrintDialog pd = new PrintDialog();
            m_PageSize = new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight);

            m_PrintJob = printJob;

            //start with the first flowDocument - but all documents need to be available for reinsert after print completes

            //we also need an event handler to see when the documents are through the loaded event as we need to wait for that
            //before custom printing them

            if (m_PrintJob.FunctionDocuments.Count > 0)
            {
                // Only the first document is hooked now; each loaded handler hooks the next one,
                // so documents are paginated in dictionary key order.
                FlowDocument = m_PrintJob.FunctionDocuments.Keys.FirstOrDefault();

                if (FlowDocument != null)
                {
                    this.FlowDocument.Loaded += new RoutedEventHandler(flowDocument_Loaded);
                }
            }
        }

        #region Variables

        FixedDocumentSequence m_Document = new FixedDocumentSequence();
        FlowDocument m_FlowDocument;

        List<PageContent> m_PrintPages = new List<PageContent>();

        readonly List<string> m_FileNames = new List<string>();

        private TaskPrintConstruct m_PrintJob;

        private Size m_PageSize;

        #endregion Variables

        #region Properties

        public FixedDocumentSequence Document
        {
            get { return m_Document; }
            set { m_Document = value; RaisePropertyChanged("Document"); }
        }

        public FlowDocument FlowDocument
        {
            get { return m_FlowDocument; }
            private set { m_FlowDocument = value; RaisePropertyChanged("FlowDocument"); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Deletion is delayed 5 seconds and tried up to 10 times per file, 50 ms apart, because
        /// the pages may still hold the XPS files open. Files that stay locked are left in place.
        /// </summary>
        public void CleanUp()
        {
            FlowDocument = null;
            Document = null;

            m_PrintPages.Clear();

            //clean up files when all is said and done - make sure we only clean up
            //what we created ourselves (we'll also "be kind"  and wait a
            //few seconds for the garbage collector to collect everything it can
            //so the max number of resources are freed up

            //https://stackoverflow.com/questions/25296352/temp-file-different-behaviour-in-debug-release
            Task.Factory.StartNew(() =>
            {
                // Runs on a background thread, so the UI is not blocked while it waits.
                System.Threading.Thread.Sleep(5000);

                foreach (var fileName in m_FileNames)
                {
                    int retryCount = 0;

                    while (System.IO.File.Exists(fileName) && retryCount < 10)
                    {
                        try
                        {
                            FileUtilities.Delete(fileName);
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(50);
                            retryCount++;
                        }
                    }
                }
            });
        }

        #endregion Methods

        #region Event Handlers

        /// <summary>
        /// Runs once per function document. It writes the paginated pages to a temporary XPS file,
        /// reads them back, removes the document from the job and hooks the next one.
        /// </summary>
        void flowDocument_Loaded(object sender, RoutedEventArgs e)
        {            
            //we need to break up the documents based on the length of the document
            //so we'll use the DocumentPaginator to create files for each print area
            //that we can analyze it this way

            //we will use the event handler to insert our next flow document for custom printing
            //once the loaded event has been fired from the first document

            //we can remove the event handler for this flow document now (there will be another created as soon as we exit the
            //event handler) if there are more flowdocument sections
            FlowDocument.Loaded -= flowDocument_Loaded;

            var printStyles = new PrintPaginator.Definition();

            // Defaults to Letter at 8.5 by 11 inches; Legal changes only the height, and Custom
            // takes both sizes from the preferences.
            double height = 11.0;
            double width = 8.5;

            switch (Preferences.PrintPaperSize)
            {
                case PrintPaperSize.A4:
                    height = 11.69;
                    width = 8.27;
                    break;
                case PrintPaperSize.Legal:
                    height = 14;
                    break;
                case PrintPaperSize.Custom:
                    height = Preferences.PrintCustomPaperSizeHeight;
                    width = Preferences.PrintCustomPaperSizeWidth;
                    break;
            }

            //Convert inches to device independent points (96 per inch according to msdn) for page size
            height *= 96;
            // A4 gives about 794 by 1122 points at 96 per inch, and Letter gives 816 by 1056.
            width *= 96;

            if (Preferences.PrintOrientation == PageOrientation.Landscape)
            {
                //flip page on landscape orientation
                printStyles.PageSize = new Size(height, width);
            }
            else
            {
                printStyles.PageSize = new Size(width, height);
            }

            //Convert inches to device independent points for margins
            printStyles.Margins = new Thickness(Preferences.PrintLeftMargin * 96
                                                , Preferences.PrintTopMargin * 96
                                                , Preferences.PrintRightMargin * 96
                                                , Preferences.PrintBottomMargin * 96);

            // The footer height and the footer delegate are only set when page numbers are on, so
            // AddFooter is never called otherwise.
            if (Preferences.PrintPageNumbers)
            {
                //app will auto scale fonts to the available drawing area
                //so I'm not trying to control that here - my default from
                //the templates gives me 0.1875 of an inch
                
                //so let's make sure we have room for the footer
                printStyles.FooterHeight = 25;

                printStyles.Footer = new PrintPaginator.DrawHeaderFooter(AddFooter);
            }

            // A header with both names needs two text lines (50 points), and one name needs 25;
            // this must match what AddHeader draws.
            if (Preferences.PrintTaskName || Preferences.PrintFunctionName)
            {
                if (Preferences.PrintTaskName && Preferences.PrintFunctionName)
                {
                    //auto scaled font is ok with this
                    printStyles.HeaderHeight = 50;
                }
                else
                {
                    //auto scaled font is ok with this as well
                    printStyles.HeaderHeight = 25;
                }

                printStyles.Header = new PrintPaginator.DrawHeaderFooter(AddHeader);
            }
            
            //get the name from the flow property that we stored it in earlier            
            printStyles.DocumentTitle = m_PrintJob.FunctionDocuments[FlowDocument];

            // Passing the count of pages collected so far lets page numbers keep counting across
            // functions instead of restarting at each one.
            var paginator = new PrintPaginator((FlowDocument)sender, printStyles, m_PrintPages.Count);            

            //ghetto hack - causes me to output each document to XPS
            //then read back the document to get the pages so
            //I get the exactly identical output configuration
            //that will be sent to the printer

            var xpsFileName = System.IO.Path.GetTempFileName();

            // GetTempFileName creates an empty file, which is deleted so XpsDocument can create a
            // new package at that path.
            FileUtilities.Delete(xpsFileName);
            
            // The path is recorded so CleanUp can delete it later. The file has to stay on disk
            // while the preview pages read from it.
            m_FileNames.Add(xpsFileName);

            // The writer must be disposed before the file is reopened read-only, so the two using
            // blocks must stay in this order.
            using (var document = new XpsDocument(xpsFileName, System.IO.FileAccess.ReadWrite))
            {
                XpsDocumentWriter writer = XpsDocument.CreateXpsDocumentWriter(document);
                writer.Write(paginator);
                writer = null;
            }

            using (var document = new XpsDocument(xpsFileName, System.IO.FileAccess.Read))
            {
                //retrieve the sequence of the document so it can be displayed
                var sequence = document.GetFixedDocumentSequence();

                //for each of the references get the document so we can retrieve the pages
                var fixedDocs = 
                    from r in sequence.References 
                    select r.GetDocument(true);

                    //loop through each document and take off each page
                    foreach (var fixedDoc in fixedDocs)
                    {
                        // The pages still load their content from the temporary file, which is why
                        // it is not deleted here.
                        m_PrintPages.AddRange(fixedDoc.Pages);
                    }
            }

            //remove this flowdocument from print consideration
            m_PrintJob.FunctionDocuments.Remove(FlowDocument);

            //grab the next flowdocument when there is one and if there is not
            //then we're done and we can let the print view page treat the document
            //as though it came from any other source

            //pluck off the next flow document if there is one and set the flowDocument
            //property again to trigger the loaded event again - if there is not another
            //flowDocument to print then we're done with the documents and we can construct the 
            //final flowdocument to send to the printout view            
            
            if (m_PrintJob.FunctionDocuments.Count > 0)
            {
                // Setting the property raises a change notification, so the view can show the
                // document, which then raises Loaded again.
                FlowDocument = m_PrintJob.FunctionDocuments.Keys.FirstOrDefault();

                if (FlowDocument != null)
                {
                    this.FlowDocument.Loaded += new RoutedEventHandler(flowDocument_Loaded);
                }
            }
            else
            {
                //generate one document reference from the stored pages

                DocumentReference docRef = new DocumentReference();
                FixedDocument doc = new FixedDocument();
                docRef.SetDocument(doc);

                foreach (PageContent pc in m_PrintPages)
                {
                    // Each page is copied with its source and base URI because a PageContent can
                    // belong to only one FixedDocument.
                    PageContent ipc = new PageContent();
                    ipc.Source = pc.Source;
                    ((System.Windows.Markup.IUriContext)ipc).BaseUri = ((System.Windows.Markup.IUriContext)pc).BaseUri;
                    // Forces the page to load now, while the temporary files still exist.
                    ipc.GetPageRoot(true);

                    doc.Pages.Add(ipc);
                }

                // The combined document is added only after the last function, so the preview
                // fills in once, with all pages.
                m_Document.References.Add(docRef);
                
                //try to move all of this collection off of the large object heap as soon as
                //we're done with it. During testing I generated dumps and found the
                //materialized object was huge because it contained the xaml pages
                //outside of the instance we're displaying to the user
                GC.Collect(3,GCCollectionMode.Forced,true);
            }
        }

        /// <summary>
        /// Draws the task name, the function name or both at the top left of the header area. With
        /// neither selected, the header is never hooked up.
        /// </summary>
        private void AddHeader(DrawingContext context, Rect bounds, int pageNumber, string pageTitle)
        {
            string output = string.Empty;

            if (Preferences.PrintTaskName && Preferences.PrintFunctionName)
            {
                output = string.Format(Resources.TaskBuilder.R.PrintPreviewTaskFunctionNameStringFormat
                                        , m_PrintJob.TaskName
                                        , Environment.NewLine
                                        , pageTitle);
            }
            else if (Preferences.PrintTaskName)
            {
                output = string.Format(Resources.TaskBuilder.R.PrintPreviewTaskNameStringFormat
                                        , m_PrintJob.TaskName);
            }
            else if (Preferences.PrintFunctionName)
            {
                output = string.Format(Resources.TaskBuilder.R.PrintPreviewFunctionNameStringFormat
                                        , pageTitle);
            }

            var fontName = App.Instance.Preferences.VisualFontFamily;

            if (Preferences.ShowAML)
            {
                fontName = App.Instance.Preferences.AMLFontFamily;
            }
            
            var format=new FormattedText(output, CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight, new Typeface(new FontFamily(fontName),FontStyles.Normal,FontWeights.Bold,FontStretches.Normal), 14, Brushes.Black);
            
            context.DrawText(format, bounds.Location);
        }

        private void AddFooter(DrawingContext context, Rect bounds, int pageNumber, string pageTitle)
        {
            // pageNumber is zero-based, so the first page prints as 1.
            var output=string.Format(Resources.TaskBuilder.R.PrintPreviewPageNumberStringFormat, pageNumber + 1);

            //default to the visual font preferences
            var fontName = App.Instance.Preferences.VisualFontFamily;

            if (Preferences.ShowAML)
            {
                fontName = App.Instance.Preferences.AMLFontFamily;
            }
            
            var format = new FormattedText(output, CultureInfo.CurrentCulture,
                                FlowDirection.LeftToRight, new Typeface(new FontFamily(fontName), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 14, Brushes.Black);

            //get the final position of the footer element - center it on the print page - and shift it down 10 points from the top of the footer
            var pos = bounds.Location.OffsetBy(
                new Point(
                    (bounds.Size.Width - format.Width) / 2, 
                    10));

            context.DrawText(format, pos);
        }

        #endregion
    }
}
