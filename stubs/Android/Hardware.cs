// Stands in for the phone's devices (gallery, camera, microphone): each waits for the user's command on the phone.
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Android.Phone
{
    public static class Hardware
    {
        static readonly object gate = new object();
        static TaskCompletionSource<string[]> gallery;
        static TaskCompletionSource<string> camera;
        static IDisposable galleryWait, cameraWait;
        static Action<string> listener;

        /// <summary>Opens the gallery; completes with the files chosen by `gallery PATH...`, or none on `back`.</summary>
        public static Task<string[]> PickFromGallery()
        {
            var tcs = new TaskCompletionSource<string[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                Finish(ref gallery, ref galleryWait, Array.Empty<string>());
                gallery = tcs;
                galleryWait = MainThread.WaitingForUser();
            }
            return tcs.Task;
        }

        /// <summary>Opens the camera; completes with the picture of `camera PATH`, or null on `back`.</summary>
        public static Task<string> TakePicture()
        {
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (gate)
            {
                Finish(ref camera, ref cameraWait, null);
                camera = tcs;
                cameraWait = MainThread.WaitingForUser();
            }
            return tcs.Task;
        }

        /// <summary>Microphone on: the next `say TEXT` calls heard(TEXT) on the main thread, then it goes off.</summary>
        public static void StartListening(Action<string> heard)
        {
            lock (gate) listener = heard;
        }

        public static void StopListening()
        {
            lock (gate) listener = null;
        }

        internal static bool GalleryOpen { get { lock (gate) return gallery != null; } }
        internal static bool CameraOpen { get { lock (gate) return camera != null; } }
        internal static bool Listening { get { lock (gate) return listener != null; } }

        internal static bool AnswerGallery(string[] files)
        {
            lock (gate) return Finish(ref gallery, ref galleryWait, files);
        }

        internal static bool AnswerCamera(string file)
        {
            lock (gate) return Finish(ref camera, ref cameraWait, file);
        }

        internal static bool Hear(string text)
        {
            Action<string> heard;
            lock (gate) { heard = listener; listener = null; }
            if (heard == null) return false;
            MainThread.Post(() => heard(text));
            return true;
        }

        /// <summary>`back` closes the gallery or the camera if one is open.</summary>
        internal static bool Cancel() => AnswerCamera(null) || AnswerGallery(Array.Empty<string>());

        /// <summary>Closes everything for a fresh app.</summary>
        internal static void Reset()
        {
            lock (gate)
            {
                gallery = null; camera = null; listener = null;
                galleryWait?.Dispose(); cameraWait?.Dispose();
                galleryWait = cameraWait = null;
            }
        }

        // Completes a pending wait; the app stops counting as waiting for the user only after its continuation is queued.
        static bool Finish<T>(ref TaskCompletionSource<T> pending, ref IDisposable wait, T result)
        {
            if (pending == null) return false;
            pending.TrySetResult(result);
            wait?.Dispose();
            pending = null; wait = null;
            return true;
        }
    }
}
