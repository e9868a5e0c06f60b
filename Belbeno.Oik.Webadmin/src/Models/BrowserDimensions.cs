namespace Belbeno.Oik.Webadmin.Models
{
    /// <summary>
    /// Модель для передачи внутренних размеров окна браузера приложения, из скрипта.
    /// </summary>
    public class BrowserDimensions
    {
        /// <summary>
        /// Ширина окна браузера.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Высота окна браузера.
        /// </summary>
        public int Height { get; set; }
    }
}
