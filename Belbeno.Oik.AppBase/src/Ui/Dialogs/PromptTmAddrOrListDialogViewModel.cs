/*
 * Turns user text into either one TM address or a run of consecutive points that share the start
 * address's type, Ch and Rtu, written as "start..end". The StringValue setter does the parsing. It
 * fills Values with the result, or clears Values and throws. _maxCount caps the size of a run and
 * is shown to the user through Hint. SetOptions sets the limit and type, then the initial text,
 * which is not parsed, and refreshes Hint.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Tm.Interfaces;
using Tin.Core;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;

namespace AppBaseNs.Ui.Dialogs
{
  [Export(typeof(IPromptTmAddrOrListDialog))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public class PromptTmAddrOrListDialogViewModel : DialogBase, IPromptTmAddrOrListDialog
  {
    #region Свойства и поля - Реализация IPromptTmAddrOrListDialog

    /// <summary>
    /// Hint reads _maxCount at each get, so SetOptions raises a change notification for it after
    /// changing the limit.
    /// </summary>
    public string Hint => $"Допускается ряд адресов (до {_maxCount}) одного КП: #TT0:1:1..{_maxCount}";

    bool _isFirst = true;
    TmType _tmType;

    string _stringValue;
    public string StringValue
    {
      get => _stringValue;
      set
      {
        this.SetPropertyValue(ref _stringValue, value, nameof(StringValue));
        // Пустое значение после создания диалога - мы НЕ проверяем, значение делаем null
        if (_isFirst)
        {
          _isFirst = false;
          return;
        }
        // "#TT0:1:1..5" splits into "#TT0:1:1" and "5". RemoveEmptyEntries drops empty pieces, so
        // text ending in ".." gives one part and goes to the single-address branch with the full
        // text.
        string[] parts = StringValue.Split("..", StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 1)
        {
          // Задан диапазон
          if (!TmAddr.TryParse(parts[0], out var start, _tmType) || !int.TryParse(parts[1], out int end)
                                                                 || start.Type == TmType.Unknown
                                                                 || end < start.Point || end > 65535)
          {
            Values = null;
            throw new BelbenoException("Некорректный ТМ-адрес");
          }
          // The count includes both ends. With the default limit of 1000, start point 1 and end
          // 1000 give 1000 addresses and pass, while end 1001 gives 1001 and throws.
          if (end - start.Point + 1 > _maxCount)
          {
            Values = null;
            throw new BelbenoException($"За один раз можно ввести не более {_maxCount} адресов");
          }
          Values = new List<TmAddr>();
          // Only the point changes. Each address copies start's Type, Ch and Rtu.
          for (int point = start.Point; point <= end; point++)
          {
            Values.Add(new TmAddr(start.Type, start.Ch, start.Rtu, point));
          }
          return;
        }
        // Единичный адрес
        if (!TmAddr.TryParse(StringValue, out var addr, _tmType) || addr.Type == TmType.Unknown)
        {
          Values = null;
          throw new BelbenoException("Некорректный ТМ-адрес");
        }
        Values = new List<TmAddr> { addr };
      }
    }

    public List<TmAddr> Values { get; private set; }

    public override DialogOptions GetDialogOptions()
      => new DialogOptions(DialogHeaderType.NormalHeader, false)
      {
        CloseWhenEnter = true
      };

    const int DefaultMaxCount = 1000;
    int _maxCount = DefaultMaxCount;

    public IPromptTmAddrOrListDialog SetOptions(PromptTmAddrOrListDialogOptions options)
    {
      Content = options.Content;
      OkButtonContent = options.OkButtonContent ?? "ОК";
      CancelButtonContent = options.CancelButtonContent ?? "Отмена";
      // A missing MaxCount uses 1000. Zero or a negative value is raised to 1, so a single-point
      // run always fits.
      _maxCount = Math.Max(1, options.MaxCount ?? DefaultMaxCount);
      _tmType = options.TmType;
      StringValue = options.DefaultValue?.ToString();
      NotifyOfPropertyChange(() => Hint);
      return this;
    }

    #endregion
  }
}
