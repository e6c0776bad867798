#pragma warning disable 1591

namespace FendeVex {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
    public partial class Resource {
        
        static Resource() {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
        public partial class Drawable {
          public const int icon=2131165184;
          static Drawable() {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
          }
          private Drawable() {
          }
        }
        public partial class Raw {
          public const int alertsound=2131755008;
          public const int Allarm=2131755009;
          static Raw() {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
          }
          private Raw() {
          }
        }
    }
}
#pragma warning restore 1591
