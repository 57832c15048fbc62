/*
 * Loads a route from KML into an embedded map page, keeps per-segment speeds in step between the
 * data grid and that page, and turns the route into timed RMC, GGA and VTG sentence triples. The
 * WebView2 control is set up first, and webui is created only after the map page finishes loading,
 * so most handlers call it with ?. or check it first. Read Line KML sends the points to the page,
 * and Set Speed builds one grid row per segment. A committed cell edit pushes that speed back to
 * the page. Generate then reads the points and speeds back from the page, walks each segment in
 * fixed time steps and collects the text in nmeatext for Save to write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using nmeagen;
using V2X.License;

namespace NMEAGEN
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Stays null until the map page finishes navigating, and stays null for good if the page
        /// file is missing.
        /// </summary>
        private WebUI? webui;
        /// <summary>
        /// Holds the whole log from the last Generate with '\n' line endings. Generate resets it at
        /// the start of each run, and Save writes it unchanged.
        /// </summary>
        private string nmeatext = "";
        /// <summary>
        /// This is the grid's ItemsSource, and because it is observable, Clear and Add in
        /// DataGridViewSpeed_update redraw the grid without rebinding.
        /// </summary>
        private readonly ObservableCollection<SpeedRow> _speedRows = new();
        public MainWindow()
        {
            InitializeComponent();
            // On a failed check, shutdown is requested and the constructor returns before the grid
            // is bound and WebView2 is started, so neither of those steps runs.
            if (LicenseV2Xone.CheckLicense() == false)
            {
                // 닫고 종료
                System.Windows.Application.Current.Shutdown();
                return;
            }

            dgSpeedSetting.ItemsSource = _speedRows;
            dgSpeedSetting.CellEditEnding += DgSpeedSetting_CellEditEnding;

            InitWebView2();

        }
        /// <summary>
        /// Runs as async void on the UI thread, so every failure is caught and shown here, because
        /// a caller could not observe it.
        /// </summary>
        private async void InitWebView2()
        {
            try
            {
                // 사용자 데이터 폴더(권한 이슈 방지)
                string userData = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "NMEAGEN", "WebView2");

                // CreateDirectory does nothing when the folder already exists, so repeated starts
                // reuse the same profile.
                Directory.CreateDirectory(userData);

                // A null browser folder uses the installed WebView2 runtime, and the second
                // argument puts the browser profile in the per-user folder built above.
                var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(null, userData);
                // This must finish before CoreWebView2 is touched below, because that property is
                // null until then.
                await MapView.EnsureCoreWebView2Async(env);

                // 디버깅 도움
                MapView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = true;
                MapView.CoreWebView2.Settings.AreDevToolsEnabled = true;

                // ✅ 웹 UI 로드: 앱 바이너리와 같은 폴더의 map 폴더 사용 (AppDomain.BaseDirectory 기준)
                string htmlPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map", "openlayers643_nmeagen.html");

                // If the page is missing, webui is never created: Generate reports this, and the
                // other buttons quietly do nothing.
                if (!File.Exists(htmlPath))
                {
                    MessageBox.Show("맵 파일이 없습니다:\n" + htmlPath, "Map File Missing");
                    return;
                }

                MapView.Source = new Uri(htmlPath);

                // ✅ 이 이후에만 ExecuteScriptAsync 사용 가능
                MapView.NavigationCompleted += (_, __) =>
                {
                    // The handler runs after every completed navigation, so reloading the page
                    // replaces webui with a fresh wrapper.
                    webui = new(MapView);
                };
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "WebView2 Init Error");
            }
        }


        private void DgSpeedSetting_CellEditEnding(object? sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits are ignored, and only committed values are pushed to the page.
            if (e.EditAction != DataGridEditAction.Commit) return;

            // The event fires before the binding writes the value back, so the new text is read
            // from the editing TextBox rather than from row.Speed.
            if (e.Row?.Item is not SpeedRow row) return;
            // A Range of "2 -> 3" gives id 2, the same 1-based id that DataGridViewSpeed_update
            // reads back with ReadSpeed(2) and stores at segSpeed[1].
            if (!TryParseStartIndex(row.Range, out var startIdx)) return;

            if (e.EditingElement is TextBox tb)
            {
                // Invariant culture makes "35.5" parse as 35.5 under any system locale. Text that
                // fails to parse leaves both the row and the page unchanged.
                if (double.TryParse(tb.Text?.Trim(),
                    NumberStyles.Float,
                    CultureInfo.InvariantCulture,
                    out double v))
                {
                    row.Speed = v;                 // VM에도 반영
                    webui!.AddSpeed(startIdx, v);

                    Console.WriteLine($"[DG] Update speed id={startIdx}, speed={v}");
                }
            }
        }


        /// <summary>
        /// Returns the number before "-&gt;". For example, "12 -&gt; 13" splits into "12 " and "
        /// 13" and gives 12, while empty or whitespace input returns false with 0.
        /// </summary>
        private static bool TryParseStartIndex(string range, out int startIdx)
        {
            startIdx = 0;
            if (string.IsNullOrWhiteSpace(range)) return false;

            var parts = range.Split(new[] { "->" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 1) return false;

            return int.TryParse(parts[0].Trim(), out startIdx);
        }

        /// <summary>
        /// Rebuilds the grid from the page, one row per segment, each row showing the speed stored
        /// in the page or the default speed.
        /// </summary>
        private void DataGridViewSpeed_update()
        {
            // Calls itself again on the UI thread through a synchronous Invoke, because the grid
            // and its collection may only be touched there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(DataGridViewSpeed_update);
                return;
            }

            // The grid is cleared first, so a route with fewer than two points, or a null webui,
            // leaves it empty.
            _speedRows.Clear();

            var coords = webui?.GetCoordinate();
            if (coords == null || coords.Length < 2)
                return;

            double defaultSpeed = 30.0;
            if (!double.TryParse(tbSpeedKmh.Text?.Trim(),
                                NumberStyles.Float,
                                CultureInfo.InvariantCulture,
                                out defaultSpeed) || defaultSpeed <= 0.0)
            {
                // TryParse writes 0 into its out value on failure, so the default has to be
                // restored here. A speed of zero or less counts as unset, as it does in the page.
                defaultSpeed = 30.0;
            }

            // ✅ 구간별 speed 배열 만들기 (핵심)
            double[] segSpeed = new double[coords.Length];
            for (int i = 0; i < coords.Length; i++)
                segSpeed[i] = defaultSpeed;

            // Ids are 1-based: ReadSpeed(j) belongs to the segment from point j to j+1 and is
            // stored at j-1, and a value of zero or less means no speed was set. With three
            // points, ReadSpeed(1) and ReadSpeed(2) fill segSpeed[0] and segSpeed[1], while
            // segSpeed[2] keeps the default and gets no row.
            for (int j = 1; j < coords.Length; j++)
            {
                double v = webui!.ReadSpeed(j);
                if (v > 0.0) segSpeed[j - 1] = v;
            }

            // ✅ 구간 추가
            for (int i = 1; i < coords.Length; i++)
            {
                // TryParseStartIndex reads the start id back from this label, so the label must
                // keep its "start -> end" shape.
                _speedRows.Add(new SpeedRow
                {
                    Range = $"{i} -> {i + 1}",
                    Speed = segSpeed[i - 1]
                });
            }
        }

        /// <summary>
        /// Prints latitude with two integer digits and longitude with three, each with five
        /// decimals. The number printed is the absolute value, and the hemisphere letter comes from
        /// the sign. Speed is converted from km/h to knots by dividing by 1.852, so 30 km/h prints
        /// as "16.199". The status field and the trailing fields are fixed.
        /// </summary>
        private static string GenerateRMC(string time, double latitude, double longitude, double speedkmh, double degree, string date)

        {
            // 모든 데이터는 ASCII문자, 콤마로 분리된다.

            // NMEA의 위도·경도 형식은 도(degree)와 분(minute)으로 나누어져 있으며, 경도는 세자리로 나타낸다.

            // NMEA의 각 문장(Sentence) 은 $GPRMC 또는 $GPGGA와 같은 Header 필드로 시작한다.
            // Header(6 char) + Sep(1 ,)

            string latDegree = string.Create(CultureInfo.InvariantCulture, $"{Math.Abs(latitude):00.00000},{(latitude >= 0 ? 'N' : 'S')}");
            string lonDegree = string.Create(CultureInfo.InvariantCulture, $"{Math.Abs(longitude):000.00000},{(longitude >= 0 ? 'E' : 'W')}");

            // 속력 knot로 변환
            string speed = string.Create(CultureInfo.InvariantCulture, $"{speedkmh / 1.852:F3}");

            // 방위각 degree
            string deg = string.Create(CultureInfo.InvariantCulture, $"{degree:F2}");

            string strrmc = $"GNRMC,{time},A,{latDegree},{lonDegree},{speed},{deg},{date},,,,V"; // time,date: UTC 시간 필수
            string retrmc = "$" + strrmc;
            // The checksum is the XOR of every character between '$' and '*', which is why it is
            // computed on the string before '$' is added. It is printed as two uppercase hex
            // digits, so 0x4B becomes "*4B".
            byte checksum = 0x00;
            foreach (char chr in strrmc)
            {
                checksum ^= (byte)chr;
            }
            retrmc += "*" + checksum.ToString("X2");

            return retrmc;
        }

        /// <summary>
        /// Uses the same position formatting as GenerateRMC. Everything after the longitude is a
        /// fixed literal, so only time and position change from one sentence to the next.
        /// </summary>
        private static string GenerateGGA(string time, double latitude, double longitude)

        {
            // 모든 데이터는 ASCII문자, 콤마로 분리된다.

            // NMEA의 위도·경도 형식은 도(degree)와 분(minute)으로 나누어져 있으며, 경도는 세자리로 나타낸다.

            // NMEA의 각 문장(Sentence) 은 $GPRMC 또는 $GPGGA와 같은 Header 필드로 시작한다.
            // Header(6 char) + Sep(1 ,)

            string latDegree = string.Create(CultureInfo.InvariantCulture, $"{Math.Abs(latitude):00.00000},{(latitude >= 0 ? 'N' : 'S')}");
            string lonDegree = string.Create(CultureInfo.InvariantCulture, $"{Math.Abs(longitude):000.00000},{(longitude >= 0 ? 'E' : 'W')}");
            string msl = $"GNGGA,{time},{latDegree},{lonDegree},2,12,0.64,26.8,M,18.6,M,,0137"; // time: UTC 시간 필수
            string nmeaMsg = "$" + msl;
            byte checksum = 0x00;
            foreach (char chr in msl)
            {
                checksum ^= (byte)chr;
            }
            nmeaMsg += "*" + checksum.ToString("X2");

            return nmeaMsg;
        }

        /// <summary>
        /// Carries only course and speed: the course goes in the true field, the magnetic field is
        /// left empty, and speed is printed in knots and km/h with three decimals, so 36 km/h gives
        /// "19.438,N,36.000,K".
        /// </summary>
        private static string GenerateVTG(double degree, double speedkmh)

        {
            // 모든 데이터는 ASCII문자, 콤마로 분리된다.

            // NMEA의 각 문장(Sentence) 은 $GPRMC 또는 $GPGGA와 같은 Header 필드로 시작한다.
            // Header(6 char) + Sep(1 ,)

            // 방위각 degree
            string deg = string.Create(CultureInfo.InvariantCulture, $"{degree:F2}");

            // 속력 knots, kmh
            string knots = string.Create(CultureInfo.InvariantCulture, $"{speedkmh / 1.852:F3}");
            string kmh = string.Create(CultureInfo.InvariantCulture, $"{speedkmh:F3}");

            string msl = $"GNVTG,{deg},T,,M,{knots},N,{kmh},K,D";
            string nmeaMsg = "$" + msl;

            byte checksum = 0x00;
            foreach (char chr in msl)
            {
                checksum ^= (byte)chr;
            }
            nmeaMsg += "*" + checksum.ToString("X2");

            return nmeaMsg;
        }

        /// <summary>
        /// Collects tuples from every element named exactly "coordinates", in document order, into
        /// one list, so several placemarks join into a single route. KML writes longitude first,
        /// which is why the order is swapped when building WGS84Coord.
        /// </summary>
        public static WGS84Coord[] GetCoordinatesFromKML(string filePath)
        {
            var coords = new List<WGS84Coord>();

            using (XmlReader reader = XmlReader.Create(filePath))
            {
                while (reader.Read())
                {
                    if (reader.IsStartElement() && reader.Name == "coordinates")
                    {
                        // Moves onto the element's text node, whose Value holds the tuple list.
                        reader.Read();
                        // Tuples must be separated by spaces. Each "lon,lat[,alt]" tuple is split
                        // on commas with the altitude ignored, and a tuple with fewer than two
                        // parts is skipped.
                        string[] coordPairs = reader.Value.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var coordPair in coordPairs)
                        {
                            string[] values = coordPair.Split(',');
                            if (values.Length >= 2)
                            {
                                double longitude = double.Parse(values[0], CultureInfo.InvariantCulture);
                                double latitude = double.Parse(values[1], CultureInfo.InvariantCulture);
                                coords.Add(new WGS84Coord(latitude, longitude));
                            }
                        }
                    }
                }
            }

            return coords.ToArray();
        }
        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            if (webui == null)
            {
                MessageBox.Show("WebUI가 초기화되지 않았습니다.\n(맵 로딩 완료 후 생성됩니다)");
                return;
            }

            // ---------------------------
            // 1) Start Time 파싱 (= 선택한 날짜 + 시/분/초/ms)
            // ---------------------------
            if (dpUtcStartDate.SelectedDate == null)
            {
                MessageBox.Show("Start Date를 선택하세요.");
                return;
            }

            // Only the date part is used here; the time of day comes from the text box.
            DateTime utcStart = dpUtcStartDate.SelectedDate.Value;

            if (!TryParseTime(tbUtcStartTime.Text?.Trim(), out TimeSpan st))
            {
                MessageBox.Show("Start Time 형식이 잘못되었습니다. 예) 15:21:49 또는 15:21:49.000");
                return;
            }

            // "10Hz" gives 10, and anything unreadable gives 0, which is replaced by 10.
            int gpsHz = GetHzFromCombo(cbGpsHz);
            if (gpsHz <= 0) gpsHz = 10;

            double defaultSpeed = 30.0;
            // A step of zero or less would never reach the next point, so such a speed counts as unset.
            if (!double.TryParse(tbSpeedKmh.Text?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out defaultSpeed) || defaultSpeed <= 0.0)
                defaultSpeed = 30.0;

            // ✅ 입력한 KST 벽시계 시간 -> UTC 타임스탬프로 변환
            TimeZoneInfo kstZone = TimeZoneInfo.FindSystemTimeZoneById("Korea Standard Time");
            // The entered values are read as wall-clock time in the "Korea Standard Time" zone,
            // not as UTC. So 09:00:00.000 becomes 00:00:00 UTC on the same day, while 05:00
            // becomes 20:00 UTC on the previous day, and the printed date can fall on the day
            // before the one picked.
            DateTime utcDateTime = TimeZoneInfo.ConvertTimeToUtc(
                new DateTime(utcStart.Year, utcStart.Month, utcStart.Day,
                             st.Hours, st.Minutes, st.Seconds, st.Milliseconds,
                             DateTimeKind.Unspecified),
                kstZone
            );

            // This is added to every computed heading before wrapping into [0,360): 359.0 plus
            // 1.35 gives 360.35, which wraps to 0.35. Adding 360 before % keeps results
            // non-negative for headings down to -360.
            double offset = 1.35;

            // ---------------------------
            // 2) 좌표 로드
            // ---------------------------
            var coords = webui.GetCoordinate();
            // Unlike the grid, a single point is accepted here: it yields one triple with heading
            // 0 and the default speed.
            if (coords == null || coords.Length == 0)
            {
                MessageBox.Show("Coords Empty!!");
                return;
            }

            // ---------------------------
            // 3) 구간별 speed 배열 준비 (WebUI에서 구간별로 가져오기) ✅
            // ---------------------------
            double[] segSpeed = new double[coords.Length];

            // 각 구간 i 에 대해 WebUI에서 speed[i] 읽어오기 (null 방지 포함)
            for (int i = 0; i < coords.Length; i++)
                segSpeed[i] = defaultSpeed;

            // Uses the same mapping as DataGridViewSpeed_update. The last entry is never
            // overwritten, so the final point's triple always uses the default speed.
            for (int j = 1; j < coords.Length; j++)
            {
                double v = webui.ReadSpeed(j);   // ✅ JS speed[id] -> C# 읽기
                if (v > 0.0) segSpeed[j - 1] = v; // ✅ RANGE(id, id+1)에서 사용하므로 segSpeed[id - 1]
            }

            // ---------------------------
            // 4) NMEA 생성
            // ---------------------------
            nmeatext = "";

            // At 10 Hz each triple is 0.1 s after the previous one.
            double stepSec = 1.0 / gpsHz;

            // Each pass writes a triple at vertex i and then walks toward i+1. Step points are
            // advanced from the vertex and then from each previous position, never snapped onto
            // the route.
            for (int i = 0; i < coords.Length; i++)
            {
                // Prints HHmmss plus two-digit hundredths taken from milliseconds, so 12:34:56.789
                // becomes "123456.78".
                string time = $"{utcDateTime:HHmmss}.{utcDateTime.Millisecond/10:D2}";
                string date = $"{utcDateTime:ddMMyy}";

                // The sentences print the Latitude and Longitude of the converted GPSCoord, while
                // the distance and heading calls keep using the WGS84Coord points.
                GPSCoord gps = Coordinate.WGS84toGPS(coords[i]);

                double degree = 0.0;
                // The last vertex has no next point, so its heading stays 0.
                if (i + 1 < coords.Length)
                {
                    degree = Coordinate.GetDegree(coords[i], coords[i + 1]) + offset;
                    degree = (degree + 360.0) % 360.0;
                }

                string rmc = GenerateRMC(time, gps.Latitude, gps.Longitude, segSpeed[i], degree, date);
                string gga = GenerateGGA(time, gps.Latitude, gps.Longitude);
                string vtg = GenerateVTG(degree, segSpeed[i]);

                nmeatext += rmc + "\n" + gga + "\n" + vtg + "\n";

                // 시간 진행
                utcDateTime = utcDateTime.AddSeconds(stepSec);

                // ---------------------------
                // 5) 구간 보간 + 다음 점까지 도달
                // ---------------------------
                double distanceMove = segSpeed[i] * (stepSec / 3600.0) * 1000.0; // meters per step

                // distanceMove is the distance covered in one step: 36 km/h at 10 Hz gives 36 ×
                // 0.1 / 3600 × 1000 = 1 m, and 30 km/h at 1 Hz gives about 8.333 m.
                if (i + 1 < coords.Length)
                {
                    // This first step is written unconditionally, so every segment produces at
                    // least two triples, even when it is shorter than one step.
                    var pos = Coordinate.GetCoordinates(coords[i], distanceMove, degree);

                    // The heading is always taken from vertex i to i+1, not from the current
                    // position, so every point in a segment shares one course and drift is not
                    // corrected.
                    degree = Coordinate.GetDegree(coords[i], coords[i + 1]) + offset;
                    degree = (degree + 360.0) % 360.0;

                    string time2 = $"{utcDateTime:HHmmss}.{utcDateTime.Millisecond/10:D2}";
                    date = $"{utcDateTime:ddMMyy}";
                    gps = Coordinate.WGS84toGPS(pos);

                    rmc = GenerateRMC(time2, gps.Latitude, gps.Longitude, segSpeed[i], degree, date);
                    gga = GenerateGGA(time2, gps.Latitude, gps.Longitude);
                    vtg = GenerateVTG(degree, segSpeed[i]);

                    nmeatext += rmc + "\n" + gga + "\n" + vtg + "\n";
                    utcDateTime = utcDateTime.AddSeconds(stepSec);

                    // 목표점까지 도달할 때까지 계속
                    while (true)
                    {
                        // The loop stops before writing once the remaining distance is within one
                        // step. The vertex triple then follows on the next outer pass, stepSec
                        // later.
                        var dist = Coordinate.distance(pos, coords[i + 1]);

                        if (dist <= distanceMove) break;

                        pos = Coordinate.GetCoordinates(pos, distanceMove, degree);

                        degree = Coordinate.GetDegree(coords[i], coords[i + 1]) + offset;
                        degree = (degree + 360.0) % 360.0;

                        string time3 = $"{utcDateTime:HHmmss}.{utcDateTime.Millisecond/10:D2}";
                        date = $"{utcDateTime:ddMMyy}";
                        gps = Coordinate.WGS84toGPS(pos);

                        rmc = GenerateRMC(time3, gps.Latitude, gps.Longitude, segSpeed[i], degree, date);
                        gga = GenerateGGA(time3, gps.Latitude, gps.Longitude);
                        vtg = GenerateVTG(degree, segSpeed[i]);

                        nmeatext += rmc + "\n" + gga + "\n" + vtg + "\n";
                        utcDateTime = utcDateTime.AddSeconds(stepSec);
                        // The loop also stops after writing when IsFrontRear returns -1. It is
                        // given the position one step further ahead, the next vertex and the
                        // heading. Together with the distance test, this is the loop's only exit.
                        if (Coordinate.IsFrontRear(Coordinate.GetCoordinates(pos, distanceMove, degree), coords[i + 1], degree) == -1)
                        {
                            break;
                        }
                    }
                }
            }
            MessageBox.Show("Generate!!");
        }

        /// <summary>
        /// Accepts hh:mm:ss with zero to three fraction digits, so "15:21:49.5" gives 500 ms. Any
        /// other shape returns false.
        /// </summary>
        private static bool TryParseTime(string? s, out TimeSpan time)
        {
            time = default;
            if (string.IsNullOrWhiteSpace(s)) return false;

            string[] formats = { @"hh\:mm\:ss", @"hh\:mm\:ss\.f", @"hh\:mm\:ss\.ff", @"hh\:mm\:ss\.fff" };
            return TimeSpan.TryParseExact(s, formats, CultureInfo.InvariantCulture, out time);
        }

        /// <summary>
        /// Reads the selected item's content and falls back to the combo's text when no
        /// ComboBoxItem is selected.
        /// </summary>
        private static int GetHzFromCombo(ComboBox cb)
        {
            var selected = cb.SelectedItem as ComboBoxItem;
            string? txt = selected?.Content?.ToString();
            if (txt == null) txt = cb.Text;
            if (string.IsNullOrWhiteSpace(txt)) return 0;

            txt = txt.Trim().ToLowerInvariant().Replace("hz", "");
            if (!int.TryParse(txt, out int hz)) return 0;
            return hz;
        }


        /// <summary>
        /// If nmeatext is empty, a warning is shown after the path is chosen and no file is
        /// written. File.WriteAllText replaces any existing file.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "텍스트 파일 (*.txt)|*.txt|모든 파일 (*.*)|*.*",
                Title = "파일 저장",
                FileName = "nmea.txt"
            };
            if (saveFileDialog.ShowDialog(this) == true)
            {
                // 파일 전체 경로 (예: C:\Users\이름\Documents\nmea.txt)
                string filePath = saveFileDialog.FileName;

                if (!string.IsNullOrWhiteSpace(nmeatext))
                {
                    try
                    {
                        // 파일 쓰기 (덮어쓰기 모드, 기존 파일이 있으면 덮어씌움)
                        File.WriteAllText(filePath, nmeatext);

                        Console.WriteLine("파일이 성공적으로 저장되었습니다.");
                        MessageBox.Show(this, "Write Done!!", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"파일 저장 중 오류 발생: {ex}");
                        MessageBox.Show(this, "파일 저장 중 오류 발생:\n" + ex.Message, "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    MessageBox.Show(this, "NMEA Empty!!", "Empty", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                Console.WriteLine("파일 저장이 취소되었습니다.");
            }

        }

        /// <summary>
        /// Only rebuilds the rows from the speeds stored in the page and sends nothing back.
        /// </summary>
        private void btnSetSpeed_Click(object sender, RoutedEventArgs e)
        {
            DataGridViewSpeed_update();
        }

        private void btnSpeedClear_Click(object sender, RoutedEventArgs e)
        {
            // Speeds are removed in the page first, so the rebuilt rows all show the default speed
            // from the text box.
            webui?.RemoveAllSpeed();
            DataGridViewSpeed_update();
        }

        private void btnReadLineKml_Click(object sender, RoutedEventArgs e)
        {
            string? initial = AppDomain.CurrentDomain.BaseDirectory;
            // 현재 경로에서 KML 파일 열기.
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initial,
                Filter = "kml files (*.kml)|*.kml",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            if (openFileDialog.ShowDialog(this) == true)
            {
                WGS84Coord[] coords;
                try
                {
                    coords = GetCoordinatesFromKML(openFileDialog.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "Read KML Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                if (coords == null || coords.Length == 0)
                {
                    MessageBox.Show("KML에서 좌표를 찾지 못했습니다.", "KML", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // (선택) 인덱스 로그
                for (int i = 0; i < coords.Length; i++)
                    Console.WriteLine($"[{i}] : {coords[i].Latitude},{coords[i].Longitude}");

                // ✅ null 가능하니까 ?. 로 호출
                webui?.SetCoords(coords);
                // The map is centred on the first route point; when webui is null, neither the
                // route nor the centre reaches the map.
                webui?.SetCenter(coords[0].Latitude, coords[0].Longitude);
            }

        }

        private void btnClearLineKml_Click(object sender, RoutedEventArgs e)
        {
            webui?.ClearCoords();
        }

        /// <summary>
        /// Reads lane geometry from a QGIS export and draws each lane on the map, then centres the
        /// map on the reference point. Any exception is shown in a message box.
        /// </summary>
        private void btnReadQgisKml_Click(object sender, RoutedEventArgs e)
        {
            string? initial = AppDomain.CurrentDomain.BaseDirectory;
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = initial,
                Filter = "kml files (*.kml)|*.kml",
                FilterIndex = 1,
                RestoreDirectory = true
            };

            if (openFileDialog.ShowDialog(this) != true) return;

            string filePath = openFileDialog.FileName;

            if (!File.Exists(filePath))
            {
                MessageBox.Show("파일이 없습니다.\n" + filePath, "KML", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                var m = kml.ReadQGISMAPCoordinates(filePath);
                Console.WriteLine("QGIS KML!");

                if (m == null || m.lanecoords == null || m.lanecoords.Length == 0)
                {
                    MessageBox.Show("QGIS KML에서 lane 좌표를 찾지 못했습니다.", "KML", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                int n = m.lanecoords.Length;
                for (int i = 0; i < n; i++)
                {
                    // laneid is read as parallel to lanecoords by index. When the array is missing
                    // or shorter, the lane's position is used as its id.
                    string laneId = (m.laneid != null && i < m.laneid.Length) ? m.laneid[i] : i.ToString();
                    // Makes one call per lane, passing its position and its lane id; the remaining
                    // arguments are fixed literals.
                    webui?.SetMAP(m.id, i.ToString(), laneId, "1", m.lanecoords[i], "null", "null");
                }

                webui?.SetCenter(m.refpoint.Latitude, m.refpoint.Longitude);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Read QGIS KML Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnClearQgisKml_Click(object sender, RoutedEventArgs e)
        {
            webui?.ClearAllMAP();
        }
    }

    /// <summary>
    /// Holds one map read from a QGIS KML, with the per-lane arrays indexed by lane position. This
    /// window reads only id, refpoint, laneid and lanecoords.
    /// </summary>
    public class MAPCoordinate
    {
        public string id;
        public WGS84Coord refpoint;
        public long speedlimit;
        public string[] laneid;
        public string[] lanename;
        public string[] approachid;
        public string[] lanedir;
        public string[] connLaneid;
        public string[] signalGroupid;
        public WGS84Coord[][] lanecoords;
    }
}
