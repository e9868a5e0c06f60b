/*
 * Document that shows a single string Content, centred in both directions, binds to exactly one
 * view and returns that view from GetView.
 */
using System;

using Caliburn.Micro;

using Tin.Core;

using HAlignment = System.Windows.HorizontalAlignment;
using VAlignment = System.Windows.VerticalAlignment;

namespace AppBaseNs.ShellServices;

public class DocumentHolder : Document {
    private string _content;

    public string Content {
        get => _content;
        set => this.SetPropertyValue(ref _content, value);
    }

    protected DocumentHolder() {
        HorizontalAlignment = HAlignment.Center;
        VerticalAlignment = VAlignment.Center;
    }

    protected object View { get; private set; }

    /// <summary>
    /// The first non-null view is kept; attaching a different view later, null included, throws
    /// SystemException, while attaching null first sets View to null and then throws
    /// ArgumentNullException.
    /// </summary>
    protected override void OnViewAttached(object view, object context) {
        if (View != null && view != View) {
            throw new SystemException("ERROR");
        }
        View = view;
        ArgumentNullException.ThrowIfNull(View, nameof(View));
    }

    #region Abstraction

    /// <summary>
    /// Ignores context and returns null until a view has been attached.
    /// </summary>
    public override object GetView(object context = null) {
        return View;
    }

    protected override void OnActivate() {
        base.OnActivate();
    }

    protected override void OnDeactivate(bool close) {
        base.OnDeactivate(close);
    }

    protected virtual void OnShowBefore() {
    }

    #endregion
}
