# Starts the site as the README does, with rows of its own dated from today, and reads the page over HTTP.
import datetime, os, re, signal, subprocess, time, urllib.parse, urllib.request
import pytest

TODAY = datetime.date.today()
START = datetime.date(TODAY.year if TODAY.month >= 8 else TODAY.year - 1, 8, 1)  # the school year's first day
EVE = START - datetime.timedelta(days=1)
EARLIER = START - datetime.timedelta(days=2)
ROWS = [('P1-today', 'P1', 'A', TODAY), ('P1-start', 'P1', 'A', START), ('P1-eve', 'P1', 'A', EVE),
        ('P1-B', 'P1', 'B', TODAY), ('P2-today', 'P2', 'A', TODAY), ('P2-eve', 'P2', 'A', EVE)]
PAGED = ['P3-%02d' % i for i in range(12)]


def day(date):
    return date.strftime('%Y%m%d')


def page(query, form=None):
    data = form and urllib.parse.urlencode(form).encode()
    html = urllib.request.urlopen('http://127.0.0.1:8080/PerExcuse.aspx?' + query, data, timeout=120).read().decode()
    return html, [re.findall(r'<td>([^<]*)</td>', row) for row in re.findall(r'<tr>\s*(<td>[^<]*</td>.*?)</tr>', html, re.S)]


def bills(rows):
    return sorted(row[0] for row in rows)


@pytest.fixture(scope='module', autouse=True)
def site(tmp_path_factory):
    rows = tmp_path_factory.mktemp('rows') / 'rows.sql'
    rows.write_text(''.join("INSERT INTO PerExcuse VALUES ('Y', '%s', 1, '%s', '%s', %s, '0800', %s, '1700', 8);\n"
                            % (bill, person, kind, day(date), day(date))
                            for bill, person, kind, date in ROWS + [(bill, 'P3', 'A', EARLIER) for bill in PAGED]))
    root = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
    started = subprocess.Popen(['bash', 'start.sh', str(rows)], cwd=root, start_new_session=True)
    try:
        for _ in range(60):
            try:
                page('mg_id=P1')
                break
            except OSError:
                time.sleep(2)
        yield
    finally:
        os.killpg(started.pid, signal.SIGTERM)


def test_own_records_since_school_year_began():
    rows = page('mg_id=P1')[1]
    assert bills(rows) == ['P1-start', 'P1-today']
    assert [row[2] for row in rows] == [day(TODAY), day(START)]


def test_given_date_only_that_days_own_records():
    assert bills(page('mg_id=P1&set_ClockDate=' + day(EVE))[1]) == ['P1-eve']


def test_admin_sees_everyones_records_since_school_year_began():
    assert bills(page('mg_id=Admin')[1]) == ['P1-start', 'P1-today', 'P2-today']


def test_pager_reaches_page_2():
    query = 'mg_id=P3&set_ClockDate=' + day(EARLIER)
    html, first = page(query)
    assert len(first) == 10 and 'Page$2' in html
    form = dict(re.findall(r'name="(__VIEWSTATE|__EVENTVALIDATION)" id="\w+" value="([^"]*)"', html),
                __EVENTTARGET='GridView1', __EVENTARGUMENT='Page$2')
    second = page(query, form)[1]
    assert len(second) == 2 and bills(first + second) == PAGED
