/*
 * Wizard page with only PageBase's two text fields, shown third.
 */
namespace AppNs.Ui.D1Pages {
    public class Page3 : PageBase {
    }
}
