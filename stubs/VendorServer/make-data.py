# Makes the vendor-server stand-in's data files (run once; its output is committed as data).
# Run in vendor-data/: cd vendor-data && python3 ../make-data.py
# Deterministic: a fixed linear congruential generator, no clock.
import datetime

seed = 20261209
def rnd():
    global seed
    seed = (seed * 1103515245 + 12345) % 2147483648
    return seed / 2147483648.0

# ID|Symbol|Exchange|Name|Sector|Industry|PE|EPS|DivYield|Shares|DPS|PEG|PTS|PTB, start price
assets = [
    ("1|ACME|NYSE|Acme Corporation|Industrials|Machinery|18.2|2.35|1.9|412000000|0.82|1.4|2.1|3.3", 84.0),
    ("2|GLBX|NASDAQ|Globex Systems|Technology|Software|31.5|1.12|0|98000000|0|2.2|6.4|8.1", 35.0),
    ("3|KWF|NZX|Kiwi Fruit Growers|Consumer Staples|Food Products|12.7|0.41|4.2|56000000|0.22|1.1|0.9|1.2", 5.2),
]
splits = {"ACME": ("NYSE", datetime.date(2026, 6, 1), 2)}   # 2-for-1: earlier raw prices are twice as high
last = datetime.date(2026, 12, 9)
days = 300

dates = []
d = last
while len(dates) < days:
    if d.weekday() < 5:
        dates.append(d)
    d -= datetime.timedelta(days=1)
dates.reverse()

head = "# Data of the vendor-server stand-in (stubs/VendorServer), made by make-data.py: %s\n"
with open("assets.txt", "w") as f:
    f.write(head % "the assets, ID|Symbol|Exchange|Name|Sector|Industry|PE|EPS|DivYield|Shares|DPS|PEG|PTS|PTB")
    for row, price in assets:
        f.write(row + "\n")
        ident, symbol = row.split("|")[0:2]
        with open("prices/%s.txt" % ident, "w") as p:
            p.write(head % ("daily prices of %s, Date|Open|High|Low|Close|Volume as traded" % symbol))
            close = price
            for day in dates:
                o = close * (1 + (rnd() - 0.5) * 0.02)
                close = o * (1 + (rnd() - 0.49) * 0.03)
                h = max(o, close) * (1 + rnd() * 0.01)
                l = min(o, close) * (1 - rnd() * 0.01)
                v = int(100000 + rnd() * 900000)
                k = splits[symbol][2] if symbol in splits and day < splits[symbol][1] else 1
                p.write("%s|%.2f|%.2f|%.2f|%.2f|%d\n" % (day.isoformat(), o * k, h * k, l * k, close * k, v))

with open("splits.txt", "w") as f:
    f.write(head % "splits, Exchange|Symbol|Date|Ratio (2-1: two shares for one)")
    for symbol, (exchange, day, k) in splits.items():
        f.write("%s|%s|%s|%d-1\n" % (exchange, symbol, day.isoformat(), k))

with open("children.txt", "w") as f:
    f.write(head % "the children-saved count")
    f.write("48213\n")
