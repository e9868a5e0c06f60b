namespace Belbeno.Oik.Logger.Interfaces { class Dummy {} }
