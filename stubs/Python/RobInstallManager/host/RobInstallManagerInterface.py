# Stand-in for the Python layer class RobInstallManager.host.RobInstallManagerInterface, which 006 RIM
# loads through PythonRuntime (ControllerProvider for a real robot controller, HostDataProvider for a
# virtual one). The real layer, and the robot controller it talks to, are not available; this class does
# the same jobs on folders of this machine:
# - virtual controller, RobInstallManagerInterface(controllerDir, productDir, databaseDir): works on the
#   folders it is given; a system is <controllerDir>/<name>/ (HOME, SYSPAR, internal/...), a product is
#   installed into <productDir>/<Name>_<Version>/ and recorded in <databaseDir>/productdb/.
# - real controller, RobInstallManagerInterface(ip, base64 user, base64 password): keeps that controller's
#   disk in <RIM_STANDIN_CONTROLLER_DIR, default <temp>/rim-standin-controllers>/<ip>/: controller.state
#   (log-on user, boot server, boot-server mode, active system), SYSTEMS/<name>/, PRODUCTS/. A new
#   folder starts as a controller in its boot server (BootServer 7.0) that takes the first user as its own.
# Written for IronPython 3.4 as 006 hosts it, without the Python standard library: files go through .NET.
import clr
clr.AddReference('System.Private.Uri')
from System import Convert, DateTime, Environment, Guid, Uri
from System.Globalization import CultureInfo
from System.IO import Directory, File, FileAttributes, Path, SearchOption
from System.Text import Encoding


def _read(path):
    values = {}
    if File.Exists(path):
        for line in File.ReadAllLines(path):
            key, _, value = line.partition('=')
            values[key] = Uri.UnescapeDataString(value)
    return values


def _write(path, values):
    Directory.CreateDirectory(Path.GetDirectoryName(path))
    File.WriteAllText(path, ''.join(k + '=' + Uri.EscapeDataString(values[k]) + '\n' for k in values))


def _lines(path):
    return [l for l in File.ReadAllLines(path) if l] if File.Exists(path) else []


def _write_lines(path, lines):
    File.WriteAllText(path, ''.join(l + '\n' for l in lines))


def _now():
    return DateTime.Now.ToString('yyyy-MM-dd HH:mm:ss', CultureInfo.InvariantCulture)


def _temp_dir():
    path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())
    Directory.CreateDirectory(path)
    return path


def _copy_files(source, target, pattern='*'):
    for f in Directory.GetFiles(source, pattern):
        File.Copy(f, Path.Combine(target, Path.GetFileName(f)), True)


def _remove_tree(path):
    if Directory.Exists(path):
        for f in Directory.GetFiles(path, '*', SearchOption.AllDirectories):
            File.SetAttributes(f, FileAttributes.Normal)
        Directory.Delete(path, True)


class RobInstallManagerInterface(object):

    def __init__(self, controller, product_dir_or_user, database_dir_or_password):
        self.status = 0
        self.state_file = None
        if Path.IsPathRooted(controller) or Directory.Exists(controller):
            self.controller_dir = controller
            self.product_dir = product_dir_or_user
            self.database_dir = database_dir_or_password
            return
        root = Environment.GetEnvironmentVariable('RIM_STANDIN_CONTROLLER_DIR') or Path.Combine(Path.GetTempPath(), 'rim-standin-controllers')
        root = Path.Combine(root, controller.replace(':', '_'))
        self.controller_dir = Path.Combine(root, 'SYSTEMS')
        self.product_dir = self.database_dir = Path.Combine(root, 'PRODUCTS')
        self.state_file = Path.Combine(root, 'controller.state')
        state = _read(self.state_file)
        if not state:
            state = {'user': product_dir_or_user, 'password': database_dir_or_password, 'mode': 'bootserver',
                     'active': '', 'bootserver-name': 'BootServer', 'bootserver-version': '7.0'}
        elif state['user'] != product_dir_or_user or state['password'] != database_dir_or_password:
            raise Exception('Controller ' + controller + ' refused the log on of user ' +
                            Encoding.UTF8.GetString(Convert.FromBase64String(product_dir_or_user)))
        _write(self.state_file, state)
        Directory.CreateDirectory(self.controller_dir)
        Directory.CreateDirectory(self.product_dir)

    # ---- controller state (real controller) ----

    def _state(self, key, value=None):
        state = _read(self.state_file)
        if value is not None:
            state[key] = value
            _write(self.state_file, state)
        return state[key]

    def get_active_system(self):
        return self._state('active')

    def activate_system(self, name):
        self._require(name)
        self._state('active', name)
        return True

    def is_in_bootserver(self):
        return self._state('mode') == 'bootserver'

    def set_controller_state(self, mode):
        if mode not in ('xstart', 'restart', 'istart'):
            raise Exception('Unknown restart mode ' + mode)
        # An X-start stops in the boot server; the other restarts start the active system, if any.
        self._state('mode', 'bootserver' if mode == 'xstart' or not self._state('active') else 'system')

    def get_bootserver_info(self):
        return {'name': self._state('bootserver-name'), 'version': self._state('bootserver-version')}

    def retreive_default_settings(self):
        folder = self._product_dir(self._state('bootserver-name'), self._state('bootserver-version'))
        if not Directory.Exists(folder) or not Directory.GetFiles(folder, '*.rsf'):
            raise Exception('The boot server has no default settings')
        target = _temp_dir()
        _copy_files(folder, target, '*.rsf')
        return target

    def install_default_settings(self, settings_file):
        folder = self._product_dir(self._state('bootserver-name'), self._state('bootserver-version'))
        Directory.CreateDirectory(folder)
        File.Copy(settings_file, Path.Combine(folder, Path.GetFileName(settings_file)), True)

    # ---- systems ----

    def _system_dir(self, name):
        return Path.Combine(self.controller_dir, name)

    def _info_file(self, name):
        return Path.Combine(self._system_dir(name), 'internal', 'ctrl', 'system.info')

    def _links_file(self, name):
        return Path.Combine(self._system_dir(name), 'internal', 'ctrl', 'system.products')

    def _license_dir(self, name):
        return Path.Combine(self._system_dir(name), 'internal', 'license')

    def _require(self, name):
        if not self.system_exists(name):
            raise Exception('System ' + str(name) + ' does not exist')

    def _touch(self, name):
        info = _read(self._info_file(name))
        info['last-modified-date'] = _now()
        _write(self._info_file(name), info)

    def system_exists(self, name):
        return bool(name) and File.Exists(self._info_file(name))

    def get_system_list(self):
        return [Path.GetFileName(d) for d in Directory.GetDirectories(self.controller_dir)
                if self.system_exists(Path.GetFileName(d))]

    def create_system(self, name, description):
        if self.system_exists(name):
            return False
        for folder in ('HOME', 'SYSPAR', 'internal/OPTIONS', 'internal/RAPID', 'internal/REPORTS', 'internal/license', 'internal/ctrl'):
            Directory.CreateDirectory(Path.Combine(self._system_dir(name), folder))
        now = _now()
        _write(self._info_file(name), {'name': name, 'desc': description or '', 'id': Guid.NewGuid().ToString(),
                                       'creation-date': now, 'last-modified-date': now})
        return True

    def get_system_details(self, name):
        self._require(name)
        info = _read(self._info_file(name))
        return [(key, info[key]) for key in ('name', 'desc', 'id', 'creation-date', 'last-modified-date')]

    def rename_system(self, new_name, old_name):
        if not self.system_exists(old_name) or Directory.Exists(self._system_dir(new_name)):
            return False
        Directory.Move(self._system_dir(old_name), self._system_dir(new_name))
        info = _read(self._info_file(new_name))
        info['name'] = new_name
        _write(self._info_file(new_name), info)
        self._touch(new_name)
        for name, version in self._products():
            info = self._product(name, version)
            if old_name in info.get('systems', '').split('|'):
                self._set_systems(name, version, [new_name if s == old_name else s for s in info['systems'].split('|')])
        if self.state_file and self._state('active') == old_name:
            self._state('active', new_name)
        return True

    def delete_system(self, name, backup=None):
        self._require(name)
        if self.state_file and self._state('active') == name:
            raise Exception('System ' + name + ' is the active system')
        for product, version in self._products():
            if self.state_file and name in self._product(product, version).get('systems', '').split('|'):
                self.uninstall_product(product, version, name)
        _remove_tree(self._system_dir(name))

    def get_system_product_list(self, name):
        self._require(name)
        return [{'name': l.split('\t')[0], 'version': l.split('\t')[1]} for l in _lines(self._links_file(name))]

    def link_product_to_system(self, name, product, version):
        self._require(name)
        if not File.Exists(self._product_file(product, version)):
            return False
        links = _lines(self._links_file(name))
        if product + '\t' + version not in links:
            _write_lines(self._links_file(name), links + [product + '\t' + version])
        return True

    def unlink_product_from_system(self, name, product, version):
        self._require(name)
        links = _lines(self._links_file(name))
        if product + '\t' + version not in links:
            return False
        links.remove(product + '\t' + version)
        _write_lines(self._links_file(name), links)
        return True

    def update_system_settings(self, product, version, name, location):
        self._require(name)
        if File.Exists(Path.Combine(location, 'system.xml')):
            File.Copy(Path.Combine(location, 'system.xml'), Path.Combine(self._system_dir(name), 'system.xml'), True)
        for f in ('controller.rsf', 'key.id', 'program.id'):
            if File.Exists(Path.Combine(location, f)):
                File.Copy(Path.Combine(location, f), Path.Combine(self._system_dir(name), 'internal', f), True)
        self._touch(name)
        return True

    def retreive_system_settings(self, name):
        self._require(name)
        settings = Path.Combine(self._system_dir(name), 'internal', 'controller.rsf')
        if not File.Exists(settings):
            raise Exception('System ' + name + ' has no settings')
        target = _temp_dir()
        File.Copy(settings, Path.Combine(target, 'controller.rsf'))
        return target

    # ---- licences of a system (real controller) ----

    def get_license_file(self, name):
        self._require(name)
        target = _temp_dir()
        _copy_files(self._license_dir(name), target)
        return target

    def install_license_files(self, files, name):
        self._require(name)
        installed = []
        for f in files:
            File.Copy(f, Path.Combine(self._license_dir(name), Path.GetFileName(f)), True)
            installed.append(Path.GetFileName(f))
        self._touch(name)
        return installed

    def uninstall_license(self, file_name, name):
        self._require(name)
        if not File.Exists(Path.Combine(self._license_dir(name), file_name)):
            raise Exception('Licence ' + file_name + ' is not installed in system ' + name)
        File.Delete(Path.Combine(self._license_dir(name), file_name))
        self._touch(name)

    # ---- products ----

    def _product_dir(self, product, version):
        return Path.Combine(self.product_dir, product + '_' + version)

    def _product_file(self, product, version):
        return Path.Combine(self.database_dir, 'productdb', product + '_' + version + '.info')

    def _product(self, product, version):
        info = _read(self._product_file(product, version))
        if not info:
            raise Exception('Product ' + product + ' ' + version + ' is not installed')
        return info

    def _set_systems(self, product, version, systems):
        info = self._product(product, version)
        info['systems'] = '|'.join(systems)
        _write(self._product_file(product, version), info)

    def _products(self):
        folder = Path.Combine(self.database_dir, 'productdb')
        if not Directory.Exists(folder):
            return []
        return [(i['name'], i['version']) for i in (_read(f) for f in Directory.GetFiles(folder, '*.info'))]

    def install_product(self, product, version, packages_path, packages, name, manifest, package_type):
        self.status = 0
        packages = list(packages)
        target = self._product_dir(product, version)
        Directory.CreateDirectory(target)
        for i, package in enumerate(packages):
            File.Copy(Path.Combine(packages_path, package), Path.Combine(target, Path.GetFileName(package)), True)
            self.status = (i + 1) * 90 // len(packages)
        info = _read(self._product_file(product, version))
        info.update({'name': product, 'version': version, 'installed_path': target, 'package_type': package_type})
        if self.state_file and package_type == 'bootserver':
            self._state('bootserver-name', product)
            self._state('bootserver-version', version)
        elif self.state_file:
            systems = [s for s in info.get('systems', '').split('|') if s]
            info['systems'] = '|'.join(systems + [name] if name not in systems else systems)
        _write(self._product_file(product, version), info)
        self.status = 100
        return True

    def uninstall_product(self, product, version, name):
        info = self._product(product, version)
        if self.state_file:
            systems = [s for s in info.get('systems', '').split('|') if s and s != name]
            if systems:
                self._set_systems(product, version, systems)
                return True
        _remove_tree(info['installed_path'])
        File.Delete(self._product_file(product, version))
        return True

    def update_product_manifest(self, product, version, file_name, location, name):
        info = self._product(product, version)
        if Path.GetFullPath(location) != Path.GetFullPath(info['installed_path']):
            File.Copy(Path.Combine(location, file_name), Path.Combine(info['installed_path'], file_name), True)
        info['manifest_location'] = info['installed_path']
        info['manifest_file'] = file_name
        _write(self._product_file(product, version), info)

    def add_virtual_license(self, product, version, file_name, location):
        info = self._product(product, version)
        File.Copy(Path.Combine(location, file_name), Path.Combine(info['installed_path'], file_name), True)
        info['virtual_license'] = file_name
        _write(self._product_file(product, version), info)

    def get_product_info(self, product, version):
        return self._product(product, version)

    def get_installed_products(self, name):
        # On a real controller a product belongs to the systems it was installed for; a virtual
        # controller's product folder serves every system.
        return [{'name': p, 'version': v} for p, v in self._products()
                if not self.state_file or name in self._product(p, v).get('systems', '').split('|')]

    def retreive_product_manifest(self, product, version, name, path):
        info = self._product(product, version)
        target = path or _temp_dir()
        Directory.CreateDirectory(target)
        File.Copy(Path.Combine(info['manifest_location'], info['manifest_file']), Path.Combine(target, info['manifest_file']), True)
        return Path.Combine(target, info['manifest_file'])

    def get_installed_rpk_of_product(self, product, version):
        return [Path.GetFileName(f) for f in Directory.GetFiles(self._product(product, version)['installed_path'], '*.rpk')]

    def make_file_readonly(self, name, product=None, version=None):
        self._set_readonly(name, product, version, FileAttributes.ReadOnly)

    def remove_file_readonly(self, name):
        self._set_readonly(name, None, None, FileAttributes.Normal)

    def _set_readonly(self, name, product, version, attributes):
        self._require(name)
        products = [(product, version)] if product else [(p['name'], p['version']) for p in self.get_installed_products(name)]
        for p, v in products:
            for f in Directory.GetFiles(self._product(p, v)['installed_path']):
                File.SetAttributes(f, attributes)

    def get_installation_status(self):
        return self.status
