using System;
using Caliburn.Micro;
using Serilog.Events;
using Tin.Core;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.Interfaces;

namespace AppBaseNs.UiBlocks.Popups;

/// <summary>
/// Управляемый элемент на экране.
/// </summary>
internal class PopupManagerItem : ModelBase, IPopupManagerItem
{
	/// <summary>
	/// Конструктор
	/// </summary>
	/// <param name="manager">Родительский панельный менеджер.</param>
	/// <param name="itemId">Id элемента (вкладки).</param>
	/// <param name="docFactory">Foктория создания документов.</param>
	public PopupManagerItem(PopupManager manager, string itemId, IDocFactory docFactory)
	{
		Manager = manager;
		ItemId = itemId;
		DocFactory = docFactory;
	}

	/// <summary>
	/// Родительский панельный менеджер.
	/// </summary>
	public PopupManager Manager { get; }

	/// <summary>
	/// Id элемента (вкладки).
	/// </summary>
	public string ItemId { get; }

	/// <summary>
	/// Фабрика документов.
	/// </summary>
	public IDocFactory DocFactory { get; }

	/// <summary>
	/// Сторона на которой отображается панель.
	/// </summary>
	public Sides Side => Sides.Right;

	/// <summary>
	/// Текст, отображаемый на вкладке.
	/// </summary>
	public string Caption { get; set; }

	/// <summary>
	/// Флаги поведения вкладки.
	/// </summary>
	public SideItemFlags Flags { get; set; }

	/// <summary>
	/// Устанавливает флаг освобождения документа при скрытии.
	/// </summary>
	/// <returns>Возвращает this для цепочки вызовов.</returns>
	public IPopupManagerItem SetDisposeDocumentOnHide()
	{
		this.Flags |= SideItemFlags.IsDisposeDocumentOnHide;
		return this;
	}

	/// <summary>
	/// Ссылка на документ.
	/// </summary>
	public ISideDocument Document => _document;
	private ISideDocument _document;

	/// <summary>
	/// Открыта ли данная панель?
	/// </summary>
	public bool IsOpened
	{
		get { return _isOpened; }
		private set { SetPropertyValue(ref _isOpened, value); }
	}
	private bool _isOpened;

	/// <summary>
	/// Остается ли данная панель открытой превая панель гаснет?
	/// </summary>
	public bool StaysOpen => this.Flags.HasFlag(SideItemFlags.StaysOpen);

	/// <summary>
	/// Использовать ли заголовок панели.
	/// </summary>
	public bool UsesHeader => this.Flags.HasFlag(SideItemFlags.UsesHeader);

	/// <summary>
	/// Использовать ли кнопку максимизации в заголовке.
	/// </summary>
	public bool UsesMaximizeButton => this.Flags.HasFlag(SideItemFlags.UsesMaximizeButton);

	/// <summary>
	/// Использовать ли кнопку закрытия в заголовке.
	/// </summary>
	public bool UsesCloseButton => this.Flags.HasFlag(SideItemFlags.UsesCloseButton);
	
	/// <summary>
	/// Максимизированное ли состояние панели при Show.
	/// </summary>
	public bool MaximizedOnShow => this.Flags.HasFlag(SideItemFlags.MaximizedOnShow);
	
	/// <summary>
	/// Освобожадется ли документ при скрытии.
	/// </summary>
	public bool IsDisposeDocumentOnHide => this.Flags.HasFlag(SideItemFlags.IsDisposeDocumentOnHide);

	/// <summary>
	/// Возможно ли отображение этого документа?
	/// </summary>
	/// <returns></returns>
	public bool CanShow()
	{
		return true;
	}

	/// <summary>
	/// Делает все необходимое для отображения этой панели в окне а не в составе вкладки.
	/// </summary>
	public void Show()
	{
		this.Manager.ShowPanelCore(this);
	}

	/// <summary>
	/// Returns false when no document can be made or the document refuses to show; IsOpened is set
	/// only on success.
	/// </summary>
	internal bool OnShow()
	{
		EnsureDocument();
		if (_document == null)
			return false;
		// Targets are set on every show, before the document's OnShow, so its resolvers point at
		// the manager.
		SetDocumentTargets();
		if (!_document.OnShow())
			return false;
		_document.Activate();
		_document.RefreshView();
		this.IsOpened = true;
		return true;
	}

	internal void OnHide()
	{
		// Either the document is released and made anew on the next show, or it is only
		// deactivated and kept.
		if (IsDisposeDocumentOnHide)
			DisposeDocument();
		else
			_document?.Deactivate(false);
		this.IsOpened = false;
	}

	public ISideDocument GetDocument()
	{
		EnsureDocument();
		return _document;
	}

	private void EnsureDocument()
	{
		if (_document != null)
			return;
		// The document is created once, on first need; a factory result that is not an
		// ISideDocument throws.
		var doc = DocFactory.MakeDocument(null, null, false, null) as ISideDocument;
		ArgumentNullException.ThrowIfNull(doc, nameof(doc));
		var iDoc = (IDocumentBaseInternal)doc;
		iDoc.OwnerType = DocumentOwnerType.ShellPopupManager;
		iDoc.Parent = Manager;
		_document = doc;
	}

	private void SetDocumentTargets()
	{
		if (_document == null)
			return;
		// Only the first matching interface gets its resolver; a document with several gets just
		// one.
		switch (_document)
		{
			case IUseTargetWorkspaceHolder useWsHolder:
				useWsHolder.TargetWorkspaceHolderResolver = () => Manager.GetTargetWorkspaceHolder();
				break;
			case IUseTargetWorkspace useWs:
				useWs.TargetWorkspaceResolver = () => Manager.GetTargetWorkspace();
				break;
			case IUseTargetDocument useDoc:
				useDoc.TargetDocumentResolver = () => Manager.GetTargetDocument();
				break;
		}
	}

	public void Dispose()
	{
		DisposeDocument();
	}

	/// <summary>
	/// Safe to call repeatedly; does nothing when no document exists.
	/// </summary>
	public void DisposeDocument()
	{
		if (_document == null)
			return;
		// Deactivated before ownership is cleared, so the document is closed while still attached
		// to the manager.
		var iDoc = (IDocumentBaseInternal)_document;
		_document.Deactivate(true);
		iDoc.OwnerType = DocumentOwnerType.None;
		iDoc.Parent = null;
		_document = null;
	}
	
}
