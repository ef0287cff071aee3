// Stand-in for the print paginator of the AutoMate.Utilities.v11 library: it lays a flow document
// out on pages of a given size and margins and draws a header and a footer on each page.

using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace AutoMate.Utilities.v11
{
    /// <summary>
    /// Paginates a flow document with margins, a header and a footer. Page numbers start after
    /// a given number of pages, so several documents can be numbered as one.
    /// </summary>
    public class PrintPaginator : DocumentPaginator
    {
        #region Nested Types
        /// <summary>
        /// Draws a header or footer into the given bounds of a page.
        /// </summary>
        /// <param name="context">The drawing context of the page.</param>
        /// <param name="bounds">The area of the header or footer.</param>
        /// <param name="pageNumber">The zero-based number of the page (0 for the first).</param>
        /// <param name="pageTitle">The title of the document.</param>
        public delegate void DrawHeaderFooter(DrawingContext context, Rect bounds, int pageNumber, string pageTitle);

        /// <summary>
        /// The page layout: size, margins, header and footer.
        /// </summary>
        public class Definition
        {
            /// <summary>
            /// Initializes a new instance of the Definition class: a US Letter page (8.5 by 11
            /// inches at 96 points per inch) with half-inch margins.
            /// </summary>
            public Definition()
            {
                PageSize = new Size(8.5 * 96, 11 * 96);
                Margins = new Thickness(48);
            }

            /// <summary>
            /// Gets or sets the page size in device independent points.
            /// </summary>
            public Size PageSize { get; set; }

            /// <summary>
            /// Gets or sets the page margins.
            /// </summary>
            public Thickness Margins { get; set; }

            /// <summary>
            /// Gets or sets the height of the header area, inside the top margin's edge.
            /// </summary>
            public double HeaderHeight { get; set; }

            /// <summary>
            /// Gets or sets the height of the footer area, inside the bottom margin's edge.
            /// </summary>
            public double FooterHeight { get; set; }

            /// <summary>
            /// Gets or sets the drawer of the header; null draws none.
            /// </summary>
            public DrawHeaderFooter Header { get; set; }

            /// <summary>
            /// Gets or sets the drawer of the footer; null draws none.
            /// </summary>
            public DrawHeaderFooter Footer { get; set; }

            /// <summary>
            /// Gets or sets the title handed to the header and footer drawers.
            /// </summary>
            public string DocumentTitle { get; set; }

            /// <summary>
            /// Gets the size left for the document's content.
            /// </summary>
            internal Size ContentSize
            {
                get
                {
                    return new Size(
                        Math.Max(1, PageSize.Width - Margins.Left - Margins.Right),
                        Math.Max(1, PageSize.Height - Margins.Top - Margins.Bottom - HeaderHeight - FooterHeight));
                }
            }

            /// <summary>
            /// Gets where the content starts on the page.
            /// </summary>
            internal Point ContentOrigin
            {
                get { return new Point(Margins.Left, Margins.Top + HeaderHeight); }
            }
        }
        #endregion

        #region Member Variables
        private readonly DocumentPaginator m_Paginator;
        private readonly Definition m_Definition;
        private readonly int m_PageOffset;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the PrintPaginator class.
        /// </summary>
        /// <param name="document">The document to paginate.</param>
        /// <param name="definition">The page layout.</param>
        /// <param name="pageOffset">The number of pages printed before this document; the first
        /// page of this document gets the zero-based number pageOffset.</param>
        public PrintPaginator(FlowDocument document, Definition definition, int pageOffset)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            m_Definition = definition ?? new Definition();
            m_PageOffset = pageOffset;

            Size contentSize = m_Definition.ContentSize;
            document.PageWidth = contentSize.Width;
            document.PageHeight = contentSize.Height;
            document.PagePadding = new Thickness(0);
            document.ColumnWidth = double.PositiveInfinity;

            m_Paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
            m_Paginator.PageSize = contentSize;
        }
        #endregion

        #region DocumentPaginator
        /// <summary>
        /// Gets a page: the document's page moved inside the margins, with the header and footer.
        /// </summary>
        /// <param name="pageNumber">The zero-based page index.</param>
        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = m_Paginator.GetPage(pageNumber);
            int printedNumber = m_PageOffset + pageNumber;

            ContainerVisual pageVisual = new ContainerVisual();

            ContainerVisual content = new ContainerVisual();
            content.Children.Add(page.Visual);
            Point origin = m_Definition.ContentOrigin;
            content.Transform = new TranslateTransform(origin.X, origin.Y);
            pageVisual.Children.Add(content);

            Size pageSize = m_Definition.PageSize;
            Thickness margins = m_Definition.Margins;
            double width = Math.Max(0, pageSize.Width - margins.Left - margins.Right);

            if (m_Definition.Header != null && m_Definition.HeaderHeight > 0)
            {
                Rect bounds = new Rect(margins.Left, margins.Top, width, m_Definition.HeaderHeight);
                pageVisual.Children.Add(Draw(m_Definition.Header, bounds, printedNumber));
            }

            if (m_Definition.Footer != null && m_Definition.FooterHeight > 0)
            {
                Rect bounds = new Rect(margins.Left, pageSize.Height - margins.Bottom - m_Definition.FooterHeight, width, m_Definition.FooterHeight);
                pageVisual.Children.Add(Draw(m_Definition.Footer, bounds, printedNumber));
            }

            Rect contentBox = new Rect(origin, m_Definition.ContentSize);
            return new DocumentPage(pageVisual, pageSize, new Rect(pageSize), contentBox);
        }

        /// <summary>
        /// Gets a value indicating whether the page count is final.
        /// </summary>
        public override bool IsPageCountValid
        {
            get { return m_Paginator.IsPageCountValid; }
        }

        /// <summary>
        /// Gets the number of pages of the document.
        /// </summary>
        public override int PageCount
        {
            get { return m_Paginator.PageCount; }
        }

        /// <summary>
        /// Gets or sets the page size; setting it lays the document out again.
        /// </summary>
        public override Size PageSize
        {
            get
            {
                return m_Definition.PageSize;
            }
            set
            {
                m_Definition.PageSize = value;
                m_Paginator.PageSize = m_Definition.ContentSize;
            }
        }

        /// <summary>
        /// Gets the document being paginated.
        /// </summary>
        public override IDocumentPaginatorSource Source
        {
            get { return m_Paginator.Source; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Draws a header or footer into a visual of its own.
        /// </summary>
        private DrawingVisual Draw(DrawHeaderFooter drawer, Rect bounds, int printedNumber)
        {
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                drawer(context, bounds, printedNumber, m_Definition.DocumentTitle);
            }

            return visual;
        }
        #endregion
    }
}
