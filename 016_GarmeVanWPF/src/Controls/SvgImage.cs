/*
 * Shows an SVG document in a WPF control by drawing it to a System.Drawing bitmap, encoding that
 * as PNG and displaying the resulting BitmapImage. Setting FileSource loads a file or web resource
 * into a private copy of the document. SizeMode, the laid-out size, the DPI and the ancestors'
 * layout transforms decide the pixel size the copy is drawn at. The bitmap is cached in
 * svgBitmapImage and dropped whenever source, size, aspect mode, colour or sub-pixel position
 * changes, after which OnRender draws it again.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Svg;
using GarmeVan.WPF;

namespace GarmeVan.WPF.Controls {
	/// <summary>
	/// Using <a href="http://svg.codeplex.com/">Scalable Vector Graphics Library</a> in WPF for displaying SVG images. 
	/// </summary>
	public class SvgImage : Control, IUriContext {
        /// <summary>
        /// Static hook shared by every instance: GetStream passes each path through it before
        /// choosing file or web access, and a null hook or null result keeps the path unchanged.
        /// </summary>
        public static Func<string, string> FileSourceRemapping;

		public static readonly DependencyProperty FileSourceProperty = DependencyProperty.Register(
			nameof(FileSource),
			typeof(string),
			typeof(SvgImage),
			new PropertyMetadata(OnFileSourceChanged));

		public static readonly DependencyProperty SizeModeProperty = DependencyProperty.Register(
			nameof(SizeMode),
			typeof(SvgImageSizeMode),
			typeof(SvgImage),
			new PropertyMetadata(SvgImageSizeMode.KeepAspectRatio, OnSizeModeChanged));

		/// <summary>
		/// Background and Foreground default to the shared Transparent brush and do not inherit, so
		/// a Foreground set on a parent never recolours the image; clipping and pixel snapping are
		/// on by default.
		/// </summary>
		static SvgImage() {

			BackgroundProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent, OnBackgroundChangedCallback) {
					Inherits = false
				});
			ForegroundProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent, OnForegroundChangedCallback) {
					Inherits = false
				});
			DefaultStyleKeyProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(typeof(SvgImage)));
			ClipToBoundsProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(true) {
					Inherits = false
				});
			UseLayoutRoundingProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(true) {
					Inherits = false
				});
			SnapsToDevicePixelsProperty.OverrideMetadata(typeof(SvgImage),
				new FrameworkPropertyMetadata(true) {
					Inherits = false
				});
		}

		/// <summary>
		/// Sub-pixel shift added to the draw position, kept by OnLayoutUpdated at half the
		/// fractional part of the control's position in its window.
		/// </summary>
		private PointF pixelOffset = new PointF(0, 0);

        public SvgImage() {
			LayoutUpdated += OnLayoutUpdated;
		}

		public SvgImageSizeMode SizeMode {
			get { return (SvgImageSizeMode)GetValue(SizeModeProperty); }
			set { SetValue(SizeModeProperty, value); }
		}

		public string FileSource {
			get { return (string)GetValue(FileSourceProperty); }
			set { SetValue(FileSourceProperty, value); }
		}
		public Uri BaseUri { get; set; }

		static void OnForegroundChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			var svgImage = sender as SvgImage;
			svgImage?.OnForegroundChanged();
		}

		static void OnBackgroundChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			var svgImage = sender as SvgImage;
			svgImage?.OnBackgroundChanged();
		}

		static void OnSizeModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
			var svgImage = sender as SvgImage;
			svgImage?.OnSizeModeChanged();
		}

		void OnSizeModeChanged() {
			svgBitmapImage = null;
			InvalidateVisual();
		}

		void OnBackgroundChanged() {
			InvalidateVisual();
		}

		/// <summary>
		/// Colour replacements are written into svgDocument itself, so returning to Transparent
		/// forces a reload to get an unrecoloured copy, while any other brush only drops the cache.
		/// The comparison is by reference: only the shared Brushes.Transparent instance counts.
		/// </summary>
		void OnForegroundChanged() {
            svgBitmapImage = null;
            if (Foreground == System.Windows.Media.Brushes.Transparent) {
				LoadImage(true);
			} else {
				svgBitmapImage = null;
				InvalidateVisual();
			}
		}

		static void OnFileSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			var svgImage = (SvgImage)d;
			svgImage.LoadImage();
		}

		string loadedFileSource;

		void LoadImage(bool force = false) {
			var source = FileSource;

			// loadedFileSource makes a repeated FileSource a no-op unless force is set.
			if (loadedFileSource == source && !force) {
				return;
			}


			loadedFileSource = source;

			if (source == null) {
				SetImage(null);
				return;
			}

			// Relative paths are resolved against the entry assembly's folder, so icons/a.svg is
			// looked up next to the executable.
			if (!source.Contains("://") && !Path.IsPathRooted(source)) {
				source = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), source);
			}

			var document = SvgHelper.Load(source, _ => {
				using (var stream = GetStream(source)) {
					return SvgDocument.Open<SvgDocument>(stream);
				}
			});

			SetImage(document);
		}

		Stream GetStream(string sourcePath) {
            sourcePath = FileSourceRemapping?.Invoke(sourcePath) ?? sourcePath;

			// Paths containing "://" are fetched over HTTP; all others are opened read-only while
			// other processes may still write the file.
			if (!sourcePath.Contains("://")) {
				return new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			}

			// Blocks until the download ends; the ConfigureAwait(false) calls keep continuations
			// off the caller's context, so blocking the UI thread does not wait on itself.
			return GetDataStreamFromUri(sourcePath).GetAwaiter().GetResult();
		}

		async Task<Stream> GetDataStreamFromUri(string uri) {
			using (var httpClient = new HttpClient()) {
				return await (await httpClient.GetAsync(uri).ConfigureAwait(false)).EnsureSuccessStatusCode().Content.ReadAsStreamAsync().ConfigureAwait(false);
			}
		}

		SvgDocument svgDocument;
		RectangleF svgOriginalBounds;

		void SetImage(SvgDocument originalDocument) {
			svgBitmapImage = null;

			if (originalDocument == null) {

				svgDocument = null;
			} else {

				// A deep copy keeps later size, aspect and colour edits away from the document
				// SvgHelper.Load returned; the view box size is the natural size used by
				// MeasureOverride and RealSize.
				svgDocument = (SvgDocument)originalDocument.DeepCopy<SvgDocument>();
				svgOriginalBounds = new RectangleF(0, 0, svgDocument.ViewBox.Width, svgDocument.ViewBox.Height);
				UpdateSvgSize();
			}

			InvalidateVisual();
		}

		protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint) {
			var measured = base.MeasureOverride(constraint);

			// Desired size is the view box size, cut per axis to a smaller positive constraint: a
			// 100x50 view box under width 80 and unbounded height measures 80x50.
			if (svgDocument != null && !svgOriginalBounds.Size.IsEmpty) {

				measured = new System.Windows.Size(svgOriginalBounds.Size.Width, svgOriginalBounds.Size.Height);

				if (constraint.Width > 0 && constraint.Width < measured.Width)
					measured.Width = constraint.Width;

				if (constraint.Height > 0 && constraint.Height < measured.Height)
					measured.Height = constraint.Height;

				return measured;
			}
			return measured;
		}

		void OnLayoutUpdated(object sender, EventArgs e) {
			// Example: a position of 10.6, 3.0 gives an offset of 0.3, 0; moving by whole pixels
			// leaves the offset and the cached bitmap unchanged.
			var offset = TranslatePoint(new System.Windows.Point(0, 0), Window.GetWindow(this));
			var newOffset = new PointF((float)(offset.X % 1) / 2, (float)(offset.Y % 1) / 2);

			if (newOffset != pixelOffset) {
				pixelOffset = newOffset;

				svgBitmapImage = null;
				InvalidateVisual();
			}
		}

		protected override void OnRender(DrawingContext dc) {
			if(Background != null)
				dc.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));

			var source = GetSvgBitmapImage();
			if (source == null)
				return;

			var renderBounds = new Rect(pixelOffset.X, pixelOffset.Y, ActualWidth, ActualHeight);
			dc.DrawImage(source, renderBounds);
		}

		// creating bitmap for every OnRender call is bad idea
		// so we save created instance in the field
		BitmapImage svgBitmapImage;

		// check if source changed since last OnRender call and creates new image if it is; otherwise returns cached image
		BitmapImage GetSvgBitmapImage() {
			if (svgDocument == null)
				return null;

			// Size is checked before the cache so a layout or DPI change since the last render
			// forces a new bitmap; colours must be applied before Draw.
			if (UpdateSvgSize())
				svgBitmapImage = null;

			if (svgBitmapImage != null)
				return svgBitmapImage;

			UpdateSvgColors();

			var bitmap = svgDocument.Draw();

			if (bitmap == null)
				return null;

			var ms = new MemoryStream();
			bitmap.Save(ms, ImageFormat.Png);
			bitmap.Dispose();

			var result = new BitmapImage();

			result.BeginInit();
			// Save leaves the stream at its end, so it is rewound before BitmapImage reads it.
			ms.Seek(0, SeekOrigin.Begin);
			result.StreamSource = ms;
			result.EndInit();
			svgBitmapImage = result;
			return svgBitmapImage;
		}

		void UpdateSvgColors() {
			// Solid brushes are copied channel by channel into an SVG colour; any other brush type
			// throws NotSupportedException while rendering.
			if (Foreground == null || Foreground == System.Windows.Media.Brushes.Transparent)
				return;

			if (Foreground is SolidColorBrush solid) {
				var solidFill = new SvgColourServer(System.Drawing.Color.FromArgb(solid.Color.A, solid.Color.R, solid.Color.G, solid.Color.B));

				UpdateSvgColors(svgDocument, "foreground", solidFill);
			} else {
				throw new NotSupportedException();
			}
		}

		void UpdateSvgColors(SvgElement root, string colorName, SvgColourServer paintServer) {
			// Replaces stroke and fill on every descendant of root, but not on root itself, when
			// the element already has that paint or declares the attribute.
			foreach (var child in root.Children) {
				if (child.Stroke != null || CanReplaceColor(child, "stroke"))
					child.Stroke = paintServer;

				if (child.Fill != null || CanReplaceColor(child, "fill"))
					child.Fill = paintServer;

				UpdateSvgColors(child, colorName, paintServer);
			}
		}

		bool CanReplaceColor(SvgElement element, string attribute) {
			return element.TryGetAttribute(attribute, out _);
		}

		bool UpdateSvgSize() {
			var changed = false;

			bool UpdateSvgDocumentSize(double width, double height) {
				var newBounds = TranslateBounds(new Rect(0, 0, width, height));

				if (svgDocument.Width != (float) newBounds.Width || svgDocument.Height != (float) newBounds.Height) {
					svgDocument.Width = (float) newBounds.Width;
					svgDocument.Height = (float) newBounds.Height;

					return true;
				}

				return false;
			}

			// Applies the LayoutTransform of each FrameworkElement ancestor in turn from the
			// direct parent upward, so inside a 2x ScaleTransform the bitmap gets twice the
			// pixels; the walk stops at the first non-FrameworkElement parent.
			Rect TranslateBounds(Rect input) {
				FrameworkElement parent = null;

				while (true) {
					parent = parent ?? VisualTreeHelper.GetParent(this) as FrameworkElement;
					if (parent == null)
						return input;

					var tmp = parent.LayoutTransform.TransformBounds(input);
					parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
					if (parent == null)
						return tmp;

					input = tmp;
				}
			}

			var dpi = VisualTreeHelper.GetDpi(this);

			SvgAspectRatio aspectRatio;
			// RealSize draws the view box at natural size in device pixels, e.g. 100 wide at 150%
			// DPI gives 150; the other modes use the laid-out size, and only KeepAspectRatio keeps
			// proportions and centres the content.
			switch (SizeMode) {
				case SvgImageSizeMode.RealSize: {
					changed = UpdateSvgDocumentSize(svgOriginalBounds.Width * dpi.DpiScaleX, svgOriginalBounds.Height * dpi.DpiScaleY);

					aspectRatio = new SvgAspectRatio(SvgPreserveAspectRatio.none);
					break;
				}

				case SvgImageSizeMode.Fill:
				case SvgImageSizeMode.KeepAspectRatio: {
					changed = UpdateSvgDocumentSize(ActualWidth * dpi.DpiScaleX, ActualHeight * dpi.DpiScaleY);

					aspectRatio = SizeMode == SvgImageSizeMode.KeepAspectRatio
						? new SvgAspectRatio(SvgPreserveAspectRatio.xMidYMid)
						: new SvgAspectRatio(SvgPreserveAspectRatio.none);
					break;
				}

				default:
					throw new ArgumentOutOfRangeException(nameof(SizeMode));
			}

			// A changed aspect setting also counts, so switching between Fill and KeepAspectRatio
			// at the same size still redraws.
			if (svgDocument.AspectRatio == null
				|| svgDocument.AspectRatio.Defer != aspectRatio.Defer
				|| svgDocument.AspectRatio.Align != aspectRatio.Align
				|| svgDocument.AspectRatio.Slice != aspectRatio.Slice) {
				changed = true;
			}

			svgDocument.AspectRatio = aspectRatio;

			return changed;
		}
	}
}
