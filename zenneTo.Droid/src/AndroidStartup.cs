using Android.App;
using Android.Content;
using zenneTo;
using zenneTo.Droid;

namespace zenneTo
{
    public class AndroidStartup
    {
        int totalCtr = 0;


        public AndroidStartup()
        {
            Starting();
        }

        void Starting()
        {

            // The application context has no task, so starting an activity needs NewTask.
            Intent intent = new Intent(Application.Context, typeof(MainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);

           
        }
    }
}
