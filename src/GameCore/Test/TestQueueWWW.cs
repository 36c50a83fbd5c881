/*
 * Runs four checks of QueueWWW in order, logging an error and stopping at the first that fails.
 * Each check requests instances by ID, waits frame by frame while processing is true, and inspects
 * error and text. It then disposes every instance and requires DownloadInQueue to be back at zero.
 * The checks cover one ID requested three times, three distinct IDs, a failing address followed by
 * a second request under the same ID, and null IDs mixed with a named one. The server behind
 * server_api must answer the info endpoint.
 */
using System.Collections;

using UnityEngine;

using GameCore.Data;
using GameCore.Net;
using GameCore.Tools;

namespace GameCore.Test
{
    //	--- Тестирование объекта QueueWWW
    public class TestQueueWWW : MonoBehaviour
    {
        void Start()
        {
            // Runs once when the component starts. StartTest can be called again, which starts
            // another separate coroutine.
            StartTest();
        }

        public void StartTest()
        {
            StartCoroutine(Process());
        }

        /// <summary>
        /// Основной тестовый процесс
        /// </summary>
        private IEnumerator Process()
        {
            //	--- Задержка, т.к. распрелены очереди на старте приложения
            yield return new WaitForSeconds(1f);

            Log.Write("Тестирование объекта QueueWWW запущено");
            string url = AppplicationData.server_api + "/api/main/info";
            // The second address is expected to fail and is used only in check 3.
            string url_wrong = "http://haha12345.com/api";
            // Every check reuses these locals and reassigns them before reading.
            QueueWWW www1 = null;
            QueueWWW www2 = null;
            QueueWWW www3 = null;

            //	---	+++++ Проверка 1 +++++ Тестирование одного запроса
            //	--- Проверяем создание
            www1 = QueueWWW.GetInstance("1", url);
            // While www1 holds ID 1, further requests under that ID are expected to return null.
            www2 = QueueWWW.GetInstance("1", url);
            www3 = QueueWWW.GetInstance("1", url);
            if (www1 == null || www2 != null || www3 != null)
            {
                Debug.LogError("Проверка 1 не пройдена");
                yield break;
            }
            //	--- Проверяем обработку
            while (www1.processing)
            {
                // Yielding 0 resumes next frame, so this polls once per frame with no time limit.
                yield return 0;
            }
            // A pass needs both an empty error and non-empty text.
            if (!string.IsNullOrEmpty(www1.error))
            {
                Debug.LogError("Проверка 1 не пройдена");
                yield break;
            }
            if (string.IsNullOrEmpty(www1.text))
            {
                Debug.LogError("Проверка 1 не пройдена");
                yield break;
            }
            Log.Write("result = {0}", www1.text);
            //	--- Проверяем уничтожение
            www1.Dispose();
            // Dispose is expected to take the instance out of the queue count at once.
            if (QueueWWW.DownloadInQueue != 0)
            {
                Debug.LogError("Проверка 1 не пройдена");
                yield break;
            }
            Debug.Log("+++++ Проверка 1 пройдена успешно +++++");


            //	---	+++++ Проверка 2 +++++ Тестирование нескольких запросов с разных ID ++++++
            //	--- Проверяем создание
            www1 = QueueWWW.GetInstance("1", url);
            // Distinct IDs must all be granted together.
            www2 = QueueWWW.GetInstance("2", url);
            www3 = QueueWWW.GetInstance("3", url);
            if (www1 == null || www2 == null || www3 == null)
            {
                Debug.LogError("Проверка 2 не пройдена");
                yield break;
            }
            //	--- Проверяем обработку
            while (www1.processing || www2.processing || www3.processing)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(www1.error)) { Debug.LogError("Проверка 2 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www1.text)) { Debug.LogError("Проверка 2 не пройдена"); yield break; }
            // Only www2's error is logged before failing; the other failures give no detail.
            if (!string.IsNullOrEmpty(www2.error)) { Log.Write(www2.error); Debug.LogError("Проверка 2 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www2.text)) { Debug.LogError("Проверка 2 не пройдена"); yield break; }
            if (!string.IsNullOrEmpty(www3.error)) { Debug.LogError("Проверка 2 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www3.text)) { Debug.LogError("Проверка 2 не пройдена"); yield break; }
            //	--- Проверяем уничтожение
            www1.Dispose();
            www2.Dispose();
            www3.Dispose();
            if (QueueWWW.DownloadInQueue != 0)
            {
                Debug.LogError("Проверка 2 не пройдена");
                yield break;
            }
            Debug.Log("+++++ Проверка 2 пройдена успешно +++++");


            //	--- +++++ Проверка 3 +++++ Проверка работы в случае ошибки +++++
            //	--- Проверяем создание
            www1 = QueueWWW.GetInstance("1", url_wrong);
            if (www1 == null)
            {
                Debug.LogError("Проверка 3 не пройдена");
                yield break;
            }
            //	--- Ждем таймаут
            float time = Time.realtimeSinceStartup;
            while (www1.processing && Time.realtimeSinceStartup - time < 6f)
            {
                yield return 0;
            }
            // The failing request must still be processing after six seconds; if it finishes
            // earlier, the check fails.
            if (!www1.processing)
            {
                Debug.LogError("Проверка 3 не пройдена");
                yield break;
            }

            //	--- Отсылаем повторный запрос
            www2 = QueueWWW.GetInstance("1", url);
            if (www2 == null)
            {
                Debug.LogError("Проверка 3 не пройдена");
                yield break;
            }
            //	--- Проверяем обработку
            while (www2.processing)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(www2.error)) { Log.Write(www2.error); Debug.LogError("Проверка 3 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www2.text)) { Debug.LogError("Проверка 3 не пройдена"); yield break; }
            while (www1.processing)
            {
                yield return 0;
            }
            // Once www1 finally ends, it must report an error.
            if (string.IsNullOrEmpty(www1.error)) { Debug.LogError("Проверка 3 не пройдена"); yield break; }
            //	--- Удаляем все коннекты
            www1.Dispose();
            www2.Dispose();
            if (QueueWWW.DownloadInQueue != 0)
            {
                Debug.LogError("Проверка 3 не пройдена");
                yield break;
            }
            Debug.Log("+++++ Проверка 3 пройдена успешно +++++");


            //	--- +++++ Проверка 4 +++++ Проверка работы с параллельными очередями +++++
            //	--- Проверяем создание
            www1 = QueueWWW.GetInstance(null, url);
            www2 = QueueWWW.GetInstance(null, url);
            www3 = QueueWWW.GetInstance("1", url);
            if (www1 == null || www2 == null || www3 == null)
            {
                Debug.LogError("Проверка 4 не пройдена");
                yield break;
            }
            //	--- Проверяем обработку
            while (www1.processing || www2.processing || www3.processing)
            {
                yield return 0;
            }
            if (!string.IsNullOrEmpty(www1.error)) { Debug.LogError("Проверка 4 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www1.text)) { Debug.LogError("Проверка 4 не пройдена"); yield break; }
            if (!string.IsNullOrEmpty(www2.error)) { Log.Write(www2.error); Debug.LogError("Проверка 4 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www2.text)) { Debug.LogError("Проверка 4 не пройдена"); yield break; }
            if (!string.IsNullOrEmpty(www3.error)) { Debug.LogError("Проверка 4 не пройдена"); yield break; }
            if (string.IsNullOrEmpty(www3.text)) { Debug.LogError("Проверка 4 не пройдена"); yield break; }
            //	--- Проверяем уничтожение
            www1.Dispose();
            www2.Dispose();
            www3.Dispose();
            if (QueueWWW.DownloadInQueue != 0)
            {
                Debug.LogError("Проверка 4 не пройдена");
                yield break;
            }
            Debug.Log("+++++ Проверка 4 пройдена успешно +++++");

            Log.Write("Тестирование объекта QueueWWW завершено");
        }
    }
}
