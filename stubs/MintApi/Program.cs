// Stand-in for the Mint web API: serves the endpoints named in Common/Constant.cs under /api/,
// with the request and response shapes of Mint's Model classes. State is kept in memory; seed
// data comes from data.json beside this file, or from the file setting MINT_API_DATA names.
// Mail the real API would send is printed to the console.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MintApi
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var data = Environment.GetEnvironmentVariable("MINT_API_DATA");
            Build(args, string.IsNullOrEmpty(data) ? Path.Combine(AppContext.BaseDirectory, "data.json") : data).Run();
        }

        /// <summary>The server, bound where --urls says, seeded from the data file.</summary>
        public static WebApplication Build(string[] args, string dataFile)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();
            var api = new Api(JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(dataFile)));
            api.Map(app);
            return app;
        }
    }

    #region Data
    public class SeedData
    {
        public List<SeedProduct> Products { get; set; } = new();
        public List<Centre> Centres { get; set; } = new();
        public List<string> SlotTimes { get; set; } = new();
        public List<JObject> Availability { get; set; } = new();
        public JObject Debug { get; set; }
    }

    public class SeedProduct
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductType { get; set; }
        public decimal Amount { get; set; }
        public List<string> Features { get; set; } = new();
    }

    public class Centre
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public int DistanceCoverage { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public List<Truck> Trucks { get; set; } = new();
    }

    public class Truck
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public bool Verified { get; set; }
        public string EmailCode { get; set; }
        public string RecoveryCode { get; set; }
        public List<JObject> Devices { get; } = new();
    }

    public class Car
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string CarMake { get; set; }
        public string CarModel { get; set; }
        public string CarColor { get; set; }
        public string CarYear { get; set; }
        public string CarRegNumber { get; set; }
        public bool? IsActive { get; set; }
        public bool? IsDeleted { get; set; }
    }

    public class ProductLine
    {
        public long Id { get; set; }
        public int AppointmentId { get; set; }
        public int ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int ProductType { get; set; }
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal Discount { set => DiscountAmount = value; }
        public double DiscountPercentage { get; set; }
        public decimal TotalAmount { get; set; }
    }

    /// <summary>Read from the booking and the update request alike; names match without regard to case.</summary>
    public class Appointment
    {
        public int Id { get; set; }
        public int CarInfoId { get; set; }
        public int UserId { get; set; }
        public DateTime AppointmentDate { get; set; }
        public int AppointmentStatus { get; set; }
        public int ServiceLocationTimeSlotId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public decimal Amount { get; set; }
        public decimal DiscountAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string CountryShortCode { get; set; }
        public string CountryName { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string EmailAddress { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public List<ProductLine> AppointmentProducts { get; set; } = new();
    }
    #endregion

    /// <summary>The endpoints and the state behind them.</summary>
    public class Api
    {
        const string NotVerified = "Your account is not verified, Please verify it to enjoy service";
        const int Booked = 1, Cancelled = 2;
        readonly SeedData seed;
        readonly List<JObject> products;
        readonly List<JObject> slots = new();
        readonly List<User> users = new();
        readonly Dictionary<string, int> tokens = new();
        readonly List<Car> cars = new();
        readonly List<Appointment> appointments = new();
        int nextId = 1;

        public Api(SeedData seed)
        {
            this.seed = seed;
            products = seed.Products.Select(p => JObject.FromObject(new
            {
                p.Id, p.Name, p.Description, p.ProductType, p.Amount, DiscountAmount = 0m, DiscountPercentage = 0.0,
                TotalAmount = p.Amount, IsActive = true,
                ProductFeatures = p.Features.Select((f, i) => new { Id = p.Id * 100 + i + 1, ProductId = p.Id, FeatureName = f, IsActive = true })
            }, serializer)).ToList();
            // One slot per centre, truck and time, so a centre with two trucks has each time twice.
            var slotId = 1;
            foreach (var centre in seed.Centres)
                foreach (var truck in centre.Trucks)
                    foreach (var time in seed.SlotTimes)
                        slots.Add(JObject.FromObject(new
                        {
                            ServiceLocationTimeSlotId = slotId++, ServiceLocationId = centre.Id, ServiceLocationName = centre.Name,
                            ServiceLocationCity = centre.City, ServiceLocationPostalCode = centre.PostalCode, centre.DistanceCoverage,
                            TruckInfoId = truck.Id, TruckName = truck.Name, TimeSlot = time
                        }));
        }

        #region Replies
        /// <summary>Whole amounts go out as integers, which the app's int amounts need.</summary>
        class WholeAmounts : JsonConverter<decimal>
        {
            public override void WriteJson(JsonWriter writer, decimal value, JsonSerializer serializer)
            {
                if (value == decimal.Truncate(value))
                    writer.WriteValue((long)value);
                else
                    writer.WriteValue(value);
            }

            public override decimal ReadJson(JsonReader reader, Type objectType, decimal existingValue, bool hasExistingValue, JsonSerializer serializer) =>
                Convert.ToDecimal(reader.Value);
        }

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new WholeAmounts() } });

        static IResult Reply(int status, string message, object data = null, object extra = null)
        {
            var body = JObject.FromObject(new { success = status == 200, message, errorCode = status == 200 ? 0 : status, errors = (object)null, responseCode = status });
            if (data != null)
                body["data"] = JToken.FromObject(data, serializer);
            if (extra != null)
                body.Merge(JObject.FromObject(extra));
            return Results.Text(body.ToString(Formatting.None), "application/json", Encoding.UTF8, status);
        }

        static IResult Ok(string message, object data = null, object extra = null) => Reply(200, message, data, extra);

        static IResult Refuse(string message) => Reply(400, message);

        static string Code() => RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");

        static void Mail(string to, string text) => Console.WriteLine($"[mail] to {to}: {text}");

        static IEnumerable<T> Page<T>(IEnumerable<T> items, JObject request)
        {
            var pager = request.GetValue("PagerParams", StringComparison.OrdinalIgnoreCase) as JObject;
            var size = (int?)pager?.GetValue("PageSize", StringComparison.OrdinalIgnoreCase) ?? 0;
            var page = (int?)pager?.GetValue("CurrentPage", StringComparison.OrdinalIgnoreCase) ?? 0;
            return size > 0 ? items.Skip(page * size).Take(size) : items;
        }

        static string Text(JObject request, string name) => (string)request.GetValue(name, StringComparison.OrdinalIgnoreCase);

        static int Number(JObject request, string name) => (int?)request.GetValue(name, StringComparison.OrdinalIgnoreCase) ?? 0;

        User Find(string email) => users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        bool SlotHeld(int slotId, DateTime day, int exceptId = 0) =>
            appointments.Any(a => a.Id != exceptId && a.AppointmentStatus == Booked && a.ServiceLocationTimeSlotId == slotId && a.AppointmentDate.Date == day.Date);

        void Store(Appointment appointment)
        {
            foreach (var line in appointment.AppointmentProducts)
            {
                line.Id = nextId++;
                line.AppointmentId = appointment.Id;
                line.TotalAmount = line.Amount - line.DiscountAmount;
            }
        }
        #endregion

        public void Map(WebApplication app)
        {
            // Sign-up and sign-in; no token needed.
            Post(app, "AppUser/register", false, (request, user) =>
            {
                var email = Text(request, "Email")?.Trim();
                if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(Text(request, "Password")))
                    return Refuse("Email and password are required");
                if (Find(email) != null)
                    return Refuse("This email is already registered");
                var created = new User { Id = nextId++, Email = email, Password = Text(request, "Password"), FirstName = Text(request, "FirstName"), LastName = Text(request, "LastName"), EmailCode = Code() };
                users.Add(created);
                Mail(email, $"your Mint verification code is {created.EmailCode}");
                return Ok($"Registered. A verification code was mailed to {email}");
            });
            Post(app, "AppUser/verifyemailotp", false, (request, user) =>
            {
                var found = Find(Text(request, "Email"));
                if (found == null)
                    return Refuse("No account with this email");
                if (found.EmailCode == null || found.EmailCode != Text(request, "EmailConfirmCode")?.Trim())
                    return Refuse("The code is not correct");
                found.Verified = true;
                found.EmailCode = null;
                return Ok("Your email is verified. Please log in");
            });
            Post(app, "AppUser/sendemailotptouser", false, (request, user) =>
            {
                var found = Find(Text(request, "Email"));
                if (found == null)
                    return Refuse("No account with this email");
                found.EmailCode = Code();
                Mail(found.Email, $"your Mint verification code is {found.EmailCode}");
                return Ok($"A new code was mailed to {found.Email}");
            });
            Post(app, "AppUser/authenticate", false, (request, user) =>
            {
                var found = Find(Text(request, "Email"));
                if (found == null || found.Password != Text(request, "Password"))
                    return Refuse("The email or password is not correct");
                if (!found.Verified)
                    return Refuse(NotVerified);
                var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
                tokens[token] = found.Id;
                return Ok("Logged in", null, new { found.FirstName, found.LastName, found.Email, found.Phone, UserId = found.Id, Token = token });
            });
            Post(app, "AppUser/resetpassword", false, (request, user) =>
            {
                var found = Find(Text(request, "Email"));
                if (found == null)
                    return Refuse("No account with this email");
                found.RecoveryCode = Code();
                Mail(found.Email, $"your Mint recovery code is {found.RecoveryCode}");
                return Ok($"A recovery code was mailed to {found.Email}");
            });
            Post(app, "AppUser/resetpasswordwithrecoverycode", false, (request, user) =>
            {
                var found = Find(Text(request, "Email"));
                if (found == null || found.RecoveryCode == null || found.RecoveryCode != Text(request, "Recoverycode")?.Trim())
                    return Refuse("The recovery code is not correct");
                if (string.IsNullOrEmpty(Text(request, "Password")))
                    return Refuse("A new password is required");
                found.Password = Text(request, "Password");
                found.RecoveryCode = null;
                return Ok("Your password is reset. Please log in");
            });

            // The signed-in user's account.
            Post(app, "AppUser/registeruserdeviceinfo", true, (request, user) =>
            {
                user.Devices.RemoveAll(d => (string)d["DeviceId"] == Text(request, "DeviceId"));
                user.Devices.Add(JObject.FromObject(new { DeviceId = Text(request, "DeviceId"), DeviceToken = Text(request, "DeviceToken"), DeviceMake = Text(request, "DeviceMake"), DeviceModel = Text(request, "DeviceModel") }));
                return Ok("Device registered");
            });
            Post(app, "AppUser/changepassword", true, (request, user) =>
            {
                if (user.Password != Text(request, "CurrentPassword"))
                    return Refuse("The current password is not correct");
                if (string.IsNullOrEmpty(Text(request, "NewPassword")))
                    return Refuse("A new password is required");
                user.Password = Text(request, "NewPassword");
                return Ok("Your password is changed");
            });
            Post(app, "AppUser/updateprofile", true, (request, user) =>
            {
                user.FirstName = Text(request, "FirstName");
                user.LastName = Text(request, "LastName");
                user.Phone = Text(request, "Phone");
                return Ok("Your profile is updated");
            });
            Post(app, "AppUser/deleteaccount", true, (request, user) =>
            {
                users.Remove(user);
                cars.RemoveAll(c => c.UserId == user.Id);
                appointments.RemoveAll(a => a.UserId == user.Id);
                foreach (var token in tokens.Where(t => t.Value == user.Id).Select(t => t.Key).ToList())
                    tokens.Remove(token);
                return Ok("Your account is deleted");
            });

            // Cars.
            Post(app, "CarInfo/addcarinfo", true, (request, user) =>
            {
                var car = request.ToObject<Car>();
                if (string.IsNullOrWhiteSpace(car.CarRegNumber))
                    return Refuse("The registration number is required");
                if (cars.Any(c => c.UserId == user.Id && string.Equals(c.CarRegNumber, car.CarRegNumber.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Refuse($"A car with registration number {car.CarRegNumber} is already registered");
                car.Id = nextId++;
                car.UserId = user.Id;
                car.CarRegNumber = car.CarRegNumber.Trim();
                car.IsActive = true;
                car.IsDeleted = false;
                cars.Add(car);
                return Ok("Your car is added", car);
            });
            Post(app, "CarInfo/getcarlistbyuser", true, (request, user) => Ok("Cars", Page(cars.Where(c => c.UserId == user.Id), request)));
            Post(app, "CarInfo/updatecarinfo", true, (request, user) =>
            {
                var car = cars.FirstOrDefault(c => c.UserId == user.Id && c.Id == Number(request, "Id"));
                if (car == null)
                    return Refuse("No such car");
                var changed = request.ToObject<Car>();
                if (cars.Any(c => c != car && c.UserId == user.Id && string.Equals(c.CarRegNumber, changed.CarRegNumber?.Trim(), StringComparison.OrdinalIgnoreCase)))
                    return Refuse($"A car with registration number {changed.CarRegNumber} is already registered");
                car.CarMake = changed.CarMake;
                car.CarModel = changed.CarModel;
                car.CarColor = changed.CarColor;
                car.CarYear = changed.CarYear;
                car.CarRegNumber = changed.CarRegNumber?.Trim();
                return Ok("Your car is updated", car);
            });
            Post(app, "CarInfo/deletecarinfo", true, (request, user) =>
            {
                var car = cars.FirstOrDefault(c => c.UserId == user.Id && c.Id == Number(request, "Id"));
                if (car == null)
                    return Refuse("No such car");
                cars.Remove(car);
                return Ok("Your car is deleted");
            });

            // Products, centres, days and slots.
            Post(app, "Product/getproductlist", true, (request, user) => Ok("Products", Page(products, request)));
            Post(app, "Appointment/getservicelocations", true, (request, user) => Ok("Service locations", Page(seed.Centres.SelectMany(centre => centre.Trucks.Select(truck => new
            {
                ServiceLocationId = centre.Id, ServiceLocationName = centre.Name, ServiceLocationCity = centre.City, ServiceLocationPostalCode = centre.PostalCode,
                centre.DistanceCoverage, centre.Latitude, centre.Longitude, TruckInfoId = truck.Id, TruckName = truck.Name
            })), request)));
            Get(app, "Appointment/getserviceavailabilityconfigs", () => Ok("Availability", seed.Availability));
            Get(app, "Me/getdebuginfo", () => Ok("Debug settings", seed.Debug));
            Post(app, "Appointment/getservicelocationtimeslots", true, (request, user) =>
            {
                var postalCode = Text(request, "PostalCode");
                if (!seed.Centres.Any(c => c.PostalCode == postalCode))
                    return Refuse("No service centre has this postal code");
                if (!DateTime.TryParse(Text(request, "AppointmentDate"), out var day))
                    return Refuse("The appointment date is not a date");
                var rows = slots.Where(s => (string)s["ServiceLocationPostalCode"] == postalCode)
                    .OrderBy(s => DateTime.Parse((string)s["TimeSlot"]).TimeOfDay).ThenBy(s => (int)s["TruckInfoId"])
                    .Select(s =>
                    {
                        var row = (JObject)s.DeepClone();
                        row["IsAlllocated"] = SlotHeld((int)s["ServiceLocationTimeSlotId"], day);
                        return row;
                    });
                return Ok("Time slots", Page(rows, request));
            });

            // Appointments.
            Post(app, "Appointment", true, (request, user) =>
            {
                var appointment = request.ToObject<Appointment>();
                if (!slots.Any(s => (int)s["ServiceLocationTimeSlotId"] == appointment.ServiceLocationTimeSlotId))
                    return Refuse("No such time slot");
                if (SlotHeld(appointment.ServiceLocationTimeSlotId, appointment.AppointmentDate))
                    return Refuse("This time slot is already booked. Please pick another");
                appointment.Id = nextId++;
                appointment.UserId = user.Id;
                appointment.AppointmentStatus = Booked;
                Store(appointment);
                appointments.Add(appointment);
                return Ok("Your appointment is booked", appointment);
            });
            Post(app, "Appointment/getappoinementsbyuserid", true, (request, user) =>
                Ok("Appointments", Page(appointments.Where(a => a.UserId == user.Id).OrderBy(a => a.AppointmentDate), request)));
            Post(app, "Appointment/cancelappointment", true, (request, user) =>
            {
                var appointment = appointments.FirstOrDefault(a => a.UserId == user.Id && a.Id == Number(request, "Id"));
                if (appointment == null)
                    return Refuse("No such appointment");
                appointment.AppointmentStatus = Cancelled;
                return Ok("Your appointment is cancelled", appointment);
            });
            Post(app, "Appointment/updateappointment", true, (request, user) =>
            {
                var index = appointments.FindIndex(a => a.UserId == user.Id && a.Id == Number(request, "Id"));
                if (index < 0)
                    return Refuse("No such appointment");
                var changed = request.ToObject<Appointment>();
                if (!slots.Any(s => (int)s["ServiceLocationTimeSlotId"] == changed.ServiceLocationTimeSlotId))
                    return Refuse("No such time slot");
                if (SlotHeld(changed.ServiceLocationTimeSlotId, changed.AppointmentDate, changed.Id))
                    return Refuse("This time slot is already booked. Please pick another");
                changed.UserId = user.Id;
                changed.AppointmentStatus = appointments[index].AppointmentStatus;
                Store(changed);
                appointments[index] = changed;
                return Ok("Your appointment is updated", changed);
            });
        }

        /// <summary>
        /// A POST endpoint; one that needs the user answers 401 without a valid bearer token.
        /// Requests are handled one at a time.
        /// </summary>
        void Post(WebApplication app, string path, bool signedIn, Func<JObject, User, IResult> handle)
        {
            app.MapPost("/api/" + path, async (HttpContext context) =>
            {
                var body = await new StreamReader(context.Request.Body).ReadToEndAsync();
                JObject request;
                try
                {
                    request = string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
                }
                catch (JsonException)
                {
                    return Refuse("The request is not JSON");
                }
                lock (this)
                {
                    User user = null;
                    if (signedIn && (user = SignedIn(context)) == null)
                        return Reply(401, "Please log in");
                    return handle(request, user);
                }
            });
        }

        void Get(WebApplication app, string path, Func<IResult> handle) =>
            app.MapGet("/api/" + path, (HttpContext context) =>
            {
                lock (this)
                    return SignedIn(context) == null ? Reply(401, "Please log in") : handle();
            });

        User SignedIn(HttpContext context)
        {
            var header = context.Request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.TryGetValue(header.Substring(7), out var id) ? users.FirstOrDefault(u => u.Id == id) : null;
        }
    }
}
