/*
 * Renders a static page of release notes under a localized "what's new" title, with no data
 * loading and no state. The layout is a card holding a headline and three sections. Each section
 * has a headline spaced with mt-8 and a bulleted list inserted as raw markup. A final external
 * link opens in a new tab. The text is fixed Russian content, so this page does not switch
 * language the way the localized title does.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Resources.Localization;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.WhatsNew;

[Authorize]
[Route("/whats-new")]
public class WhatsNewPage : OikPage
{
    [Inject] private AppInfo AppInfo { get; set; } = null!;

    /// <summary>
    /// Runs synchronously because the page fetches nothing. Only the title and icon are set, and
    /// PageIcon.None requests no icon.
    /// </summary>
    protected override void OnInitialized()
    {
        SetTitleAndIcon(L.Nav_WhatsNew, PageIcon.None);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The numbers passed to each builder call are sequence numbers that Blazor uses to match
        // elements between renders. They must stay unique within this method when sections are
        // added or removed.
        __builder.OpenComponent<SurfaceContainer>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<SurfaceCard>(2);
            __builder2.AddAttribute(3, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<Headline>(4);
                __builder3.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(6, " Что нового в III квартале 2026?");
                }));
                __builder3.CloseComponent();
                // These whitespace strings only reproduce the spacing between elements. They
                // change nothing visible beyond normal HTML whitespace.
                __builder3.AddMarkupContent(7, "\n    \n    ");
                __builder3.OpenComponent<Headline>(8);
                // The class is passed as a component parameter, so the mt-8 spacing takes effect
                // only if Headline applies it to its output.
                __builder3.AddComponentParameter(9, "class", "mt-8");
                __builder3.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(11, "Заметки к событиям");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(12, "\n    ");
                // AddMarkupContent inserts this string as HTML without escaping it. Any edit must
                // therefore stay well-formed HTML, with tags closed inside the same string.
                __builder3.AddMarkupContent(13, "<ul class=\"mt-2 list-disc list-inside space-y-2 text-sm\"><li><strong>Добавление заметок</strong>: используются комментарий, время и теги событий.</li>\n      <li><strong>Отображение заметок</strong>: вывод сохраненных заметок при просмотре архива событий.</li>\n      <li><strong>Быстрый поиск</strong>: фильтр событий по наличию заметок.</li></ul>\n\n    ");
                __builder3.OpenComponent<Headline>(14);
                __builder3.AddComponentParameter(15, "class", "mt-8");
                __builder3.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(17, "Оперативные схемы и SVG");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(18, "\n    ");
                // The same ul classes are repeated in every section, so a styling change has to be
                // made in each list string.
                __builder3.AddMarkupContent(19, "<ul class=\"mt-2 list-disc list-inside space-y-2 text-sm\"><li><strong>Проверка по топологии</strong>: контроль корректности переключения коммутационных аппаратов по топологии сети (включение на заземленный участок и др.).</li>\n      <li><strong>Смещение плакатов</strong>: ручное смещение плакатов относительно заданного исходного положения с помощью навигационных кнопок.</li>\n      <li><strong>Скрипты</strong>: вызов заданного скрипта по нажатию на элемент SVG.</li></ul>\n\n    ");
                __builder3.OpenComponent<Headline>(20);
                __builder3.AddComponentParameter(21, "class", "mt-8");
                __builder3.AddAttribute(22, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddMarkupContent(23, "Другие изменения");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(24, "\n    ");
                __builder3.AddMarkupContent(25, "<ul class=\"mt-2 list-disc list-inside space-y-2 text-sm\"><li><strong>Телеметрия</strong>: подсветка взведенных АПС по важности в таблицах.</li>\n      <li><strong>Интерфейс</strong>: новый вариант отображения базы данных телеметрии на одной странице.</li>\n      <li><strong>Оптимизация</strong>: ускорение загрузки и работы каталога документов.</li>\n      <li><strong>Безопасность</strong>: обновление системных библиотек.</li></ul>\n\n    ");
                // target="_blank" opens the link in a new browser tab and leaves the app page
                // open.
                __builder3.AddMarkupContent(26, "<div class=\"mt-8\"><a href=\"https://vendor.example/releases/2026-3\" target=\"_blank\">Подробнее на сайте компании «Примерсофт»</a></div>");
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }
}
