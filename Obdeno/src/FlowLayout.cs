/*
 * Arranges SectionTileViewModel tiles in two equal-width columns and keeps one templated child per
 * item of Source. A tile whose Span is TileSpan.Span takes the full width, placed below both
 * columns. FlowLayoutManager computes every child's bounds and the total request into a shared
 * LayoutInformation. OnMeasure fills that cache for a finite width, and LayoutChildren reuses it
 * while it is still valid for the same width and height. Child insertions and removals invalidate
 * once per batch rather than once per child.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Obdeno {
  /// <summary>
  /// Result of the last layout calculation. ChildBounds holds one rectangle per child in child
  /// order, and FlowLayout.InvalidateLayout clears IsValid.
  /// </summary>
  internal class LayoutInformation {
    public LayoutInformation() {
      ChildBounds = new List<Rectangle>();
    }

    public bool IsValid { get; set; }
    public Size Constraint { get; set; }
    public Size Request { get; set; }
    public List<Rectangle> ChildBounds { get; set; }
  }

  internal class FlowLayoutManager {
    private readonly LayoutInformation _layoutInformation;
    private readonly IList<View> _children;
    /// <summary>
    /// Number of columns among which a non-spanning tile's width is divided.
    /// </summary>
    private const int SegmentCount = 2;

    public FlowLayoutManager(LayoutInformation layoutInformation, IList<View> children) {
      _layoutInformation = layoutInformation;
      _children = children;
    }

    /// <summary>
    /// Half-width tiles alternate between columns, starting on the left, and each goes under the
    /// last tile of its own column. A spanning tile goes under the taller column, resets both
    /// column tops to its bottom and sends the next half tile to the left. x serves as both the
    /// left edge and the gap between columns: x = 10 and width 300 give half tiles 145 wide at x 10
    /// and x 165.
    /// </summary>
    public void Layout(double x, double y, double widthConstraint, double heightConstraint) {
      // ChildBounds is resized to the child count first so that it can be written by index.
      while (_layoutInformation.ChildBounds.Count < _children.Count) {
        _layoutInformation.ChildBounds.Add(Rectangle.Zero);
      }

      if (_layoutInformation.ChildBounds.Count > _children.Count) {
        _layoutInformation.ChildBounds.RemoveRange(_children.Count,
          _layoutInformation.ChildBounds.Count - _children.Count);
      }

      var actualHeight = 0.0;
      var actualWidth = widthConstraint;

      var currentChildBoundsIndex = 0;
      var leftColumnTop = 0.0;
      var rightColumnTop = 0.0;
      var columnLeft = true;

      foreach (View child in _children) {
        var viewModel = GetViewModel(child);
        var span = viewModel.Span;
        double width, horizontalShift, verticalShift;
        if (span == TileSpan.Span) {
          width = actualWidth;
          columnLeft = true;
          horizontalShift = x;
          verticalShift = Math.Max(leftColumnTop, rightColumnTop) + y;
        } else {
          var doubleHorizontalSpacing = 1 * x;
          width = (actualWidth - doubleHorizontalSpacing) / SegmentCount;
          horizontalShift = columnLeft ? x : x + width + x;
          verticalShift = (columnLeft ? leftColumnTop : rightColumnTop) + y;
        }

        // Each child is measured at its column width with the height left below its top. Only the
        // requested height is used; the width stays the column width.
        var childRequest = child.Measure(width, heightConstraint - verticalShift);
        _layoutInformation.ChildBounds[currentChildBoundsIndex] =
          new Rectangle(horizontalShift, verticalShift, width, childRequest.Request.Height);

        if (span != TileSpan.Span) {
          if (columnLeft) {
            leftColumnTop = _layoutInformation.ChildBounds[currentChildBoundsIndex].Bottom;
          } else {
            rightColumnTop = _layoutInformation.ChildBounds[currentChildBoundsIndex].Bottom;
          }

          columnLeft = !columnLeft;
        } else {
          leftColumnTop = rightColumnTop = _layoutInformation.ChildBounds[currentChildBoundsIndex].Bottom;
        }

        // The request height is the lowest bottom, which already includes the y offset.
        actualHeight = Math.Max(actualHeight, _layoutInformation.ChildBounds[currentChildBoundsIndex].Bottom);
        currentChildBoundsIndex++;
      }

      _layoutInformation.Request = new Size(actualWidth, actualHeight);
      _layoutInformation.Constraint = new Size(widthConstraint, heightConstraint);
      _layoutInformation.IsValid = true;
    }

    /// <summary>
    /// Every child's BindingContext must be a SectionTileViewModel: any other type fails the cast,
    /// and a null one fails when Span is read.
    /// </summary>
    private SectionTileViewModel GetViewModel(View view) {
      return ((SectionTileViewModel)view.BindingContext);
    }
  }

  /// <summary>
  /// Content written inside the element in XAML sets Template.
  /// </summary>
  [ContentProperty("Template")]
  public class FlowLayout : Layout<View> {
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(propertyName: nameof(Source),
      returnType: typeof(ObservableCollection<SectionTileViewModel>),
      declaringType: typeof(FlowLayout),
      defaultValue: null,
      propertyChanged: (bindable, oldValue, newValue) =>
        ((FlowLayout) bindable).OnSourceChanged((ObservableCollection<SectionTileViewModel>) oldValue,
          (ObservableCollection<SectionTileViewModel>) newValue));

    private LayoutInformation _layoutInformation;

    public FlowLayout() {
      _layoutInformation = new LayoutInformation();
    }

    public ObservableCollection<SectionTileViewModel> Source {
      get => (ObservableCollection<SectionTileViewModel>) GetValue(SourceProperty);
      set => SetValue(SourceProperty, value);
    }

    public DataTemplate Template { get; set; }

    protected override void LayoutChildren(double x, double y, double width, double height) {
      // Reuses the bounds from OnMeasure when nothing has invalidated them since and they were
      // computed for this width and height.
      if (!_layoutInformation.IsValid || _layoutInformation.Constraint != new Size(width, height)) {
        CalculateLayout(x, y, width, height);
      }

      for (var i = 0; i < Children.Count; i++) {
        Children[i].Layout(_layoutInformation.ChildBounds[i]);
      }
    }

    /// <summary>
    /// An infinite width leaves the cache untouched and returns the previous Request, which is
    /// empty before any finite measure. Padding's left and top give the origin of the tiles.
    /// </summary>
    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint) {
      if (!double.IsInfinity(widthConstraint)) {
        CalculateLayout(Padding.Left, Padding.Top, widthConstraint, heightConstraint);
      }

      return new SizeRequest(_layoutInformation.Request, _layoutInformation.Request);
    }

    /// <summary>
    /// The insert and remove batches call InvalidateLayout themselves, once, after all their
    /// children have changed.
    /// </summary>
    protected override bool ShouldInvalidateOnChildAdded(View child) {
      return false;
    }

    protected override bool ShouldInvalidateOnChildRemoved(View child) {
      return false;
    }

    /// <summary>
    /// Marks the cache stale so the next LayoutChildren recomputes the bounds even for an unchanged
    /// size.
    /// </summary>
    protected override void InvalidateLayout() {
      _layoutInformation.IsValid = false;
      base.InvalidateLayout();
    }

    private void CalculateLayout(double x, double y, double widthConstraint, double heightConstraint) {
      var manager = new FlowLayoutManager(_layoutInformation, Children);
      manager.Layout(x, y, widthConstraint, heightConstraint);
    }


    /// <summary>
    /// Template must be set before items arrive. index++ keeps the batch in source order: inserting
    /// A and B at 3 puts A at 3 and B at 4.
    /// </summary>
    private void InsertChildren(int index, IList items) {
      for (var i = 0; i < items.Count; i++) {
        var view = (View) Template.CreateContent();
        view.BindingContext = items[i];
        Children.Insert(index++, view);
      }

      InvalidateLayout();
    }

    private void RemoveChildren(int index, IList items) {
      // Removes from the highest index down so lower indices stay valid: index 2 with 3 items
      // removes 4, then 3, then 2.
      for (var i = index + items.Count - 1; i >= index; i--) {
        Children.RemoveAt(i);
      }

      InvalidateLayout();
    }

    private void OnSourceChanged(ObservableCollection<SectionTileViewModel> oldValue,
      ObservableCollection<SectionTileViewModel> newValue) {
      // The old collection's current count decides how many leading children are removed.
      if (oldValue != null) {
        oldValue.CollectionChanged -= SourceCollectionChanged;
        RemoveChildren(0, oldValue);
      }

      if (newValue != null) {
        InsertChildren(0, newValue);
        newValue.CollectionChanged += SourceCollectionChanged;
      }
    }

    private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      switch (e.Action) {
        case NotifyCollectionChangedAction.Add:
          InsertChildren(e.NewStartingIndex, e.NewItems);
          break;
        case NotifyCollectionChangedAction.Remove:
          RemoveChildren(e.OldStartingIndex, e.OldItems);
          break;
        default:
          // Reset, Replace and Move rebuild every tile from the source.
          Children.Clear();
          InsertChildren(0, Source);
          break;
      }
    }
  }
}
